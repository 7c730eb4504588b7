/*
 * Adjusts boid velocities each frame with up to three optional rules, switched by rule1 to rule3
 * and weighted by c1 to c3. SetBoid must run first to take the boid array and population and,
 * while the global flags are set, copy the manager's vision and neighbour radii onto every boid.
 * Rules run in order and write velocities straight into the boids, so later rules, and later boids
 * within a rule, see values already changed this frame.
 */
using UnityEngine;

public class BoidRuleManager : MonoBehaviour
{
    private SingleBoid[] boid;
    private int pop;
    
    private bool is_vision_space_global = true;
    private bool is_neighbor_space_global = true;

    public float c1=0.1f;
    public float c2=5;
    public float c3=0.01f;

    // ここでどのrule（Single Boidの行動規則）を作用させているのか選択する
    public bool rule1;
    public bool rule2;
    public bool rule3;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // boid 情報を配置する（operatorみたいなもの）
    public void SetBoid(BoidManager m){
        boid=m.boid;
        pop=m.pop;
        
        // boid の属性を設定
        if(is_vision_space_global){
            for(int i=0; i<pop; i++){
                boid[i].SetVisionSpace(m.vision_space);
            }
        }
        if(is_neighbor_space_global){
            for(int i=0; i<pop; i++){
                boid[i].SetNeighborSpace(m.neighbor_space);
            }
        }
    }

    // 各ruleをセットする
    public void ApplyRules(){
        if(rule1){
            ApplyRule1();
        }
        if(rule2){
            ApplyRule2();
        }
        if(rule3){
            ApplyRule3();
        }
    }

    // 各ruleのアルゴリズム
    void ApplyRule1(){
        for(int i=0; i<pop; i++){
            Vector3 center = new Vector3();
            int seen = 0;
            for(int j=0; j<pop; j++){
                // Steers toward the mean position of other boids within this boid's vision radius
                // by a c1 share of the gap; with c1 0.1 and a centre 20 units away, velocity
                // toward it grows by 2.
                if(j != i && Vector3.Distance(boid[i].pos,boid[j].pos)<boid[i].vision_space){
                    center = center+boid[j].pos;
                    seen++;
                }
            }
            if(seen>0){
                center = center/seen;
                boid[i].SetVelocity(boid[i].vel+(center-boid[i].pos)*c1);
            }
        }
    }
    
    void ApplyRule2(){
        for(int i=0; i<pop; i++){
            Vector3 v = boid[i].vel;
            for(int j=0; j<pop; j++){
                if(j != i && Vector3.Distance(boid[i].pos,boid[j].pos)<boid[i].neighbor_space){
                    // Each boid closer than neighbor_space adds a push away from it, proportional
                    // to their offset and scaled by c2; pushes are summed, not averaged, so more
                    // close boids push harder.
                    v = v+(boid[i].pos-boid[j].pos)*c2;
                }
            }
            boid[i].SetVelocity(v);
        }
    }

    void ApplyRule3(){
        for(int i=0; i<pop; i++){
            Vector3 mean_vel = new Vector3();
            int seen = 0;
            for(int j=0; j<pop; j++){
                if(j != i && Vector3.Distance(boid[i].pos,boid[j].pos)<boid[i].vision_space){
                    mean_vel = mean_vel+boid[j].vel;
                    seen++;
                }
            }
            if(seen>0){
                mean_vel = mean_vel/seen;
                // Moves velocity a c3 fraction of the way toward the mean velocity of the boids it
                // sees.
                boid[i].SetVelocity(boid[i].vel+(mean_vel-boid[i].vel)*c3);
            }
        }
    }
}
