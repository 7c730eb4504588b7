/*
 * Drives the simulation each frame. Start creates the boids, link bars and cluster spheres from
 * Resources prefabs. Each Update then hides all overlays, passes itself to the rule component to
 * steer velocities, optionally draws links between boids within vision_space, and optionally runs
 * cluster analysis and shows one sphere per cluster. The other components get pop, vision_space
 * and the boid array through their SetBoid methods, SingleBoid reads the static fields directly,
 * and keyboard input toggles the modes and rerandomises the flock.
 */
using UnityEngine;

public class BoidManager : MonoBehaviour
{
    private BoidClusterAnalysis ana;
    private BoidRuleManager rule;

    [HideInInspector] public SingleBoid[] boid;
    private GameObject[] cball;
    /// <summary>
    /// Triangular table: the pair (i, j) with j &gt; i sits at connection[i][j-i-1], so row i has
    /// pop-i-1 entries; for pop 50, pair (3, 6) is at [3][2].
    /// </summary>
    private GameObject[][] connection;

    public float vision_space = 35;
    public float neighbor_space = 10;

    /// <summary>
    /// Fixed after Start, because the arrays here and in the analysis are sized from it.
    /// </summary>
    public int pop = 50;
    public static int flyspace = 400;
    public static int flyheight = 200;
    public static float speedmax = 100;

    public static bool mode_2d = true;
    public static bool mode_analysis = false;
    public static bool mode_connectivity = false;

    /// <summary>
    /// Cluster statistics stop accumulating after this many analysed frames.
    /// </summary>
    private float countmax = 1000;

    private float cls_sum;
    private float cls_count;
    private float cls_mean; // Cluster mean

    private int make_friends_frame;

    void Start(){
        rule = GetComponent<BoidRuleManager>();
        ana = GetComponent<BoidClusterAnalysis>();

        boid = new SingleBoid[pop];
        // Scene objects named ParentBoid, ParentConnection and ParentClusterBall must exist, and
        // prefabs Boid, Connection and ClusterBall must be loadable from Resources.
        GameObject parent = GameObject.Find("ParentBoid");
        for(int i=0; i<pop; i++){
            GameObject g = Instantiate((GameObject)Resources.Load("Boid"),parent.transform);
            boid[i] = g.GetComponent<SingleBoid>();
        }
        connection = new GameObject[pop][];
        GameObject parent2 = GameObject.Find("ParentConnection");
        for(int i=0; i<pop; i++){
            connection[i]=new GameObject[pop-i-1];
            for(int j=i+1; j<pop; j++){
                // Assets_Resources以下にプレハブを配置している必要がある
                connection[i][j-i-1]=Instantiate((GameObject)Resources.Load("Connection"),parent2.transform);
            }
        }
        cball = new GameObject[pop];
        GameObject parent3 = GameObject.Find("ParentClusterBall");
        for(int i=0; i<pop; i++){
            // One sphere per boid is enough, because csum can never exceed pop.
            cball[i]=Instantiate((GameObject)Resources.Load("ClusterBall"), parent3.transform);
        }
    }
    
    void Update(){
        // Hiding everything first makes links and spheres disappear on frames where their mode is
        // off.
        ResetActive();
        // --------- boid の位置と速度を設定する ---------

        // boid に作用する rule を設定する
        rule.SetBoid(this); // boid 情報のインスタンスをrule managerに渡してboidを操作可能に設定
        rule.ApplyRules(); // rule manager の rule を有効にする

        // --------- boid の描画 ---------
        if(mode_connectivity){ // boid 間コネクティビティ表示モードのオン・オフ
            ShowConnectivity();
        }

        // --------- クラスター解析 ---------
        if(mode_analysis){ // オンになっている場合に解析を行う
            ana.SetBoid(this); // boid 情報のインスタンスをクラスター解析machineに渡してboidのクラスター解析と各クラスター情報の保存を行うように設定
            ana.SetMinimumPop((int)Mathf.Floor(pop/10f)); // 台数の1割の個体数がいるクラスターを形成条件とする
            ana.CountCluster(); // クラスター解析を実行
            int num_make_friends = ana.UpdFriendsHistory(10); // フレンズ度 n period continuous
            // クラスターの大きさを表示する場合
            ShowClusterBall(); // クラスター情報を見て、クラスターを覆う球を表示する

            if(cls_count < countmax){
                cls_sum+=ana.csum;
                // Running mean of csum over analysed frames; dividing by count+1 before the
                // increment keeps it exact, so csum 2 then 4 gives means 2 then 3.
                cls_mean=cls_sum/(cls_count+1);
                cls_count++;
                // Counts frames in which at least one pair reached 10 consecutive shared frames.
                if(num_make_friends>=1){make_friends_frame++;}
            }
        }

         // --------- マウス・キーボードによるインタラクション ---------
            
        // ステージ上に配置したboid全員の位置を初期化
            if(Input.GetKeyDown(KeyCode.I)){
                InitBoidPosition();
                InitBoidVelocity();
            }

        // クラスター解析モードのオン・オフ
            if(Input.GetKeyDown(KeyCode.A)){
                if(!mode_analysis){
                    mode_analysis = true;
                }else{
                    mode_analysis = false;
                }
            }
        // boid間コネクティビティ表示モードのオン・オフ
            if(Input.GetKeyDown(KeyCode.C)){
                if(!mode_connectivity){
                    mode_connectivity = true;
                }else{
                    mode_connectivity = false;
                }
            }

        // 2Dモードのオン・オフ

            if(Input.GetKeyDown(KeyCode.Alpha2)){
                mode_2d = true;
            }
            if(Input.GetKeyDown(KeyCode.Alpha3)){
                mode_2d = false;
            }
    }
    
    // 全boidの位置の初期化
    void InitBoidPosition(){
        for(int i=0; i<pop; i++){
            boid[i].SetRandomPosition();
        }
    }

    // 全boidの速度の初期化
    void InitBoidVelocity(){
        for(int i=0; i<pop; i++){
            boid[i].SetRandomVelocity();
        }
    }

    void ShowConnectivity(){
        for(int i=0; i<pop; i++){
            Vector3 boid1_pos = boid[i].pos;
            for(int j=i+1; j<pop; j++){
                Vector3 boid2_pos = boid[j].pos;

                float d = Vector3.Distance(boid1_pos,boid2_pos);
                if(d<vision_space){
                    connection[i][j-i-1].SetActive(true);
                    // Centres the bar between the two boids and aims it from the first to the
                    // second, with its z scale growing with their distance.
                    connection[i][j-i-1].transform.position = (boid1_pos+boid2_pos)/2;
                    connection[i][j-i-1].transform.rotation = Quaternion.LookRotation(boid2_pos-boid1_pos);
                    connection[i][j-i-1].transform.localScale = new Vector3(0.5f,0.5f,d/2+10);
                }else{
                    connection[i][j-i-1].SetActive(false);
                }

            }
        }
    }
    
    void ShowClusterBall(){
        // 毎フレーム、有効なクラスターボールの数が変わるのでまずは全非表示に
        for(int i=0; i<pop; i++){
            cball[i].SetActive(false);
        }
        // クラスター解析のcluster_idに従ってクラスターを覆う球を表示する
        for(int i=0; i<ana.csum; i++){
            // Only the first csum spheres are placed; the rest stay hidden by the loop above.
            cball[i].transform.position = ana.cog[i];
            float rd = ana.rad[i]*2;
            cball[i].transform.localScale= new Vector3(rd,rd,rd);
            cball[i].SetActive(true);
        }
    }

    // Reset
    void ResetActive(){
        // クラスターボールを全非表示に
        for(int i=0; i<pop; i++){
            cball[i].SetActive(false);
        }
        // 間をつなぐオブジェクトをすべて非表示に
        for(int i=0; i<pop; i++){
            for(int j=i+1; j<pop; j++){
                connection[i][j-i-1].SetActive(false);
            }
        }
    }

}
