/*
 * Holds one boid's state and keeps it inside the flying volume. Each Update copies the position
 * and Rigidbody velocity into pos and vel for the rule and analysis code. It then reflects
 * velocity at the walls, caps speed at speedmax and, in 2D mode, sets height to zero. Start reads
 * the manager's static bounds and speed limit, so they are in place before a random position and
 * velocity are drawn.
 */
using UnityEngine;

public class SingleBoid : MonoBehaviour
{

    public Vector3 pos;
    public Vector3 vel;
    public float vision_space;
    public float neighbor_space;

    private Rigidbody rb;
    private float xmax;
    private float xmin;
    private float ymax;
    private float ymin;
    private float zmax;
    private float zmin;
    private float speedmax;

    void Start()
    {
        speedmax = BoidManager.speedmax;
        rb = GetComponent<Rigidbody>();
        SetBorder();
        SetRandomPosition();
        SetRandomVelocity();
    }

    // Update is called once per frame
    void Update()
    {
        pos = transform.position;
        vel = rb.velocity;  // Single Boidのアルゴリズム内で参照できるように代入しておく
        Rebound();
        LimitVelocity();
        ConstrainHeight();
    }

    // 壁に当たった時に跳ね返る機能
    void Rebound(){
        // A component flips only while the boid is outside and still moving outward, so a boid
        // already heading back is not flipped again as it re-enters.
        if((pos.x>xmax && vel.x>0) || (pos.x<xmin && vel.x<0)){
                rb.velocity = new Vector3(-vel.x, vel.y, vel.z);
                vel=rb.velocity;
        }
        if((pos.y>ymax && vel.y>0) || (pos.y<ymin && vel.y<0)){
                rb.velocity = new Vector3(vel.x, -vel.y, vel.z);
                vel=rb.velocity;
        }
        if((pos.z>zmax && vel.z>0) || (pos.z<zmin && vel.z<0)){
                rb.velocity = new Vector3(vel.x, vel.y, -vel.z);
                vel=rb.velocity;
        }
    }

    // 速度に上限を付ける（壁にぶつかったりした時用）
    void LimitVelocity(){
        float v = Vector3.Magnitude(vel);
        if(v>speedmax){
            // Scales the whole vector and keeps its direction: a speed of 200 with a limit of 100
            // is halved.
            rb.velocity*=(speedmax/v);
        }
        vel=rb.velocity;
    }

    // 2Dモードに設定された場合はy座標をゼロに固定する　
    void ConstrainHeight(){
        if(BoidManager.mode_2d){
            pos=new Vector3(pos.x, 0, pos.z);
            transform.position=pos;
        }
    }

    public void SetBorder(){
        // With flyspace 400 and flyheight 200, x and z span -200 to 200 and y spans 0 to 200.
        xmax = 0.5f*BoidManager.flyspace;
        xmin = -0.5f*BoidManager.flyspace;
        ymin = 0;
        ymax = BoidManager.flyheight;
        zmax = 0.5f*BoidManager.flyspace;
        zmin = -0.5f*BoidManager.flyspace;
    }

    public void SetRandomPosition(){
        float x = xmin+(xmax-xmin)*Random.value;
        float y = ymin+(ymax-ymin)*Random.value;
        float z = zmin+(zmax-zmin)*Random.value;
        this.transform.position=new Vector3(x,y,z);
        pos=this.transform.position;
    }

    public void SetRandomVelocity(){
        // Each component is drawn from [-speedmax, speedmax], so the speed can reach about 1.73
        // times the limit until the next LimitVelocity.
        float vx = -speedmax+2*speedmax*Random.value;
        float vy = -speedmax+2*speedmax*Random.value;
        float vz = -speedmax+2*speedmax*Random.value;
        rb.velocity=new Vector3(vx,vy,vz);
        vel=rb.velocity;
    }

    public void SetVelocity(Vector3 v){
        rb.velocity = v;
        vel=rb.velocity;
    }

    public void SetVisionSpace(float vs){
        vision_space = vs;
    }

    public void SetNeighborSpace(float ns){
        neighbor_space = ns;
    }
}
