/*
 * Groups boids into clusters each frame and keeps a pairwise record of how long boids have stayed
 * together. SetBoid must run first: it takes the boid array, population and vision radius from the
 * manager and sizes cluster_id. CountCluster then links boids closer than the vision radius,
 * spreads those links transitively, keeps groups that reach minimumpop and fills csum, cog, rad
 * and cpop. UpdFriendsHistory reads the cluster_id that CountCluster left, so it must follow it
 * within the same frame.
 */
using UnityEngine;

public class BoidClusterAnalysis : MonoBehaviour
{
    private SingleBoid[] boid;
    private int pop;
    private float vision_space;

    private int minimumpop=2; // 作られるクラスターの個体数の最低数

    public int csum; // クラスターの数
    public Vector3[] cog; // 各クラスターの重心
    public float[] rad; // 各クラスターの代表半径
    public int[] cpop; // 各クラスターの個体数
    public int[] cluster_id; // 各boidの所属するcluster

    public int[][] friends_history; // フレンズ度 自分と他の個体が同じクラスターにいる場合は加算していく
    
    public void Start()
    {
        // フレンズ度の初期化
        friends_history=new int[9999][];
        for(int i=0; i<9999; i++){
            friends_history[i]=new int[9999];
            for(int j=0; j<9999; j++){
                friends_history[i][j]=0;
            }
        }
    }

    // BoidManager.csからデータを取り出す関数
    public void SetBoid(BoidManager m){
        boid=m.boid;
        pop=m.pop;
        vision_space=m.vision_space;

        cluster_id=new int[pop];
    }

    // 個体数の最低数を設定する関数
        public void SetMinimumPop(int p){
            minimumpop=p;
        }

    // 友達度の初期化
    public void InitFriendsHistory(BoidManager m){
        pop=m.pop;
        // Replaces the 9999-square table made in Start with one sized to the current pop.
        friends_history=new int[pop][];
        for(int i=0; i<pop; i++){
            friends_history[i]=new int[pop];
            for(int j=0; j<pop; j++){
                friends_history[i][j]=0;
            }
        }
    }

    // 友達度を更新する関数（同じクラスターにいれば足して、そうでなければ0にする）
    // 友達度が指定した値に達した場合は友達数をカウントアップする
    public int UpdFriendsHistory(int fperiod){
        // Counts pairs whose run of shared frames reaches fperiod exactly on this call, so each
        // unbroken run is counted once. With fperiod 10, a pair clustered for 12 frames in a row
        // is counted only on the 10th.
        int num_make_friends = 0;
        for(int i=0; i<pop; i++){
            int cl_i = cluster_id[i];
            // Only j > i is visited, and both [i][j] and [j][i] are written so the table stays
            // symmetric.
            for(int j=(i+1); j<pop; j++){
                int cl_j = cluster_id[j];
                // A boid outside any cluster (-1) breaks all its pairs, even with another
                // unclustered boid, because -1 == -1 would otherwise count as shared.
                if (cl_i == -1){
                    friends_history[i][j]=0;
                    friends_history[j][i]=0;
                }else if(cl_i == cl_j){
                    friends_history[i][j]++;
                    friends_history[j][i]++;
                    if(friends_history[i][j] == fperiod){
                        num_make_friends++;
                    }
                }else{
                    friends_history[i][j]=0;
                    friends_history[j][i]=0;
                }
            }
        }
        return num_make_friends;
    }

    /// <summary>
    /// Builds the direct-neighbour matrix, closes it transitively, then walks boids in index order.
    /// The first unchecked boid of each group stands for it, and the group is kept only if its
    /// count reaches minimumpop, with ids 0 to csum-1 given in that order.
    /// </summary>
    public void CountCluster()
    {   bool[][] camera_neighbor, group_neighbor;
        int group_sum;
        bool[] is_yet_checked;
        int[] group_pop, group_id;
        int i,j,k;

        // クラスター情報を初期化（所属していなければ-1）
        for(i=0; i<pop; i++){
            cluster_id[i]=-1;
        }

        // 視野空間内のboid情報と近傍のboid（同じクラスターに属するboid）情報を初期化
        camera_neighbor = new bool[pop][];
        group_neighbor = new bool[pop][];
        for(i=0; i<pop; i++){
            camera_neighbor[i]=new bool[pop];
            group_neighbor[i]=new bool[pop];
            for(j=0; j<pop; j++){
                camera_neighbor[i][j] = false;
                group_neighbor[i][j] = false;
            }
        }

        // boid i が boid j を視野空間内に捕捉しているかを判定
        for(i=0; i<pop; i++){
            for(j=0; j<pop; j++){
                // Links are symmetric because distance is, and the self pair is skipped, so a boid
                // reaches itself only through another boid.
                if (j != i && Vector3.Distance(boid[i].pos,boid[j].pos)<vision_space){
                    camera_neighbor[i][j]=true;
                    group_neighbor[i][j]=true;
                }
            }
        }

        // 隣が隣、その隣が…を探索し、group_neighborをtrueに更新する
        bool is_search_finished;
        // Repeats until a pass adds no link, which gives the transitive closure. With A near B and
        // B near C but A far from C, a pass adds A to C, and A also reaches itself through B.
        do {
            is_search_finished = true;
            for(i=0; i<pop; i++){
                for(j=0; j<pop; j++){
                    if(group_neighbor[i][j]){
                        for(k=0; k<pop; k++){
                            if(camera_neighbor[j][k] && !group_neighbor[i][k]){
                                group_neighbor[i][k]=true;
                                is_search_finished=false;
                            }
                        }
                    }
                }
            }
        }while(!is_search_finished);

        // クラスターの数を数える
        group_sum=-1;
        is_yet_checked = new bool[pop];  // 数え済みのboidはtrue、未数えはfalse
        group_pop = new int[pop]; // グループの大きさを数える配列
        group_id = new int[pop]; // coutしたクラスターを数え上げる

        // 初期化
        csum=0;
        for(i=0; i<pop; i++){
            is_yet_checked[i]=false;
            group_pop[i]=0;
            group_id[i]=0;
        }

        // 1つ目のboidからgorup_neighborがtrueになるboidを探していく
        for(i=0; i<pop; i++){
            if(!is_yet_checked[i]){
                group_sum++;
                is_yet_checked[i]=true; // i番目は数えた

                for(j=0; j<pop; j++){ // group_neighborがtrueのboidを数えていく
                    // This counts row i of the closure, which includes i itself only when i has a
                    // neighbour: the chain A-B-C gives 3, while a lone boid gives 0.
                    if(group_neighbor[i][j]){
                        is_yet_checked[j]=true; 
                        group_pop[group_sum]++;
                    }
                }

                // The manager sets minimumpop to floor(pop/10), for example 5 for 50 boids; at 0,
                // even a lone boid with count 0 is accepted as a cluster.
                if(group_pop[group_sum]>=minimumpop){
                    csum ++; // クラスターを認める条件を満たしたのでクラスター数をカウントアップ
                    // group_id holds each accepted cluster's population under its final id and is
                    // copied into cpop below.
                    group_id[csum-1]=group_pop[group_sum];

                    cluster_id[i]=csum-1; // クラスターに割り振られるidは「クラスターを認める条件を満たした順」なので，始めから順番にidを割り振れるように，csumは1多いので-1した値を設定する。

                    // Starting at i+1 is enough, because a lower-index member of this group would
                    // already have marked i as checked when its own group was counted.
                    for(j=i+1;j<pop;j++){
                        if(group_neighbor[i][j]){
                            cluster_id[j]=csum-1;
                        }
                    }
                }
            }
        }
        
        // クラスター情報と代表半径を配列に格納（主に描画用）
        cog = new Vector3[csum];
        cpop = new int[csum];
        rad = new float[csum];

        for(i=0; i<csum; i++){
            cpop[i] = group_id[i];
            // クラスターの重心を求める
            float clustered_num=0;
            Vector3 sum_of_pos;
            sum_of_pos = new Vector3();
            for(j=0; j<pop; j++){
                if(cluster_id[j]==i){
                    sum_of_pos = sum_of_pos+boid[j].pos;
                    clustered_num++;
                }
            }
            // clustered_num is at least 1, because the founding boid i always receives its cluster
            // id.
            cog[i]=new Vector3(sum_of_pos.x/clustered_num,sum_of_pos.y/clustered_num,sum_of_pos.z/clustered_num);

            // クラスターの代表半径を求める
            float cl_radius;
            cl_radius=0;
            for(j=0; j<pop; j++){
                if(cluster_id[j]==i){
                    // The radius is the largest member distance from the centroid, so a sphere of
                    // diameter 2*rad encloses every member.
                    if(cl_radius<Vector3.Distance(cog[i],boid[j].pos)){
                        cl_radius=Vector3.Distance(cog[i],boid[j].pos);
                    }
                }
            }
            rad[i]=cl_radius;
        }
        
    }
}
