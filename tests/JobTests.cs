using System.Linq;
using UnityEngine;
using Xunit;

// The scripts keep static modes and the stand-in keeps one scene, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    // The scene as the example builds it, after its first frame, with the modes at their defaults.
    static BoidManager Fresh()
    {
        // The modes are static and would carry over from the previous test, so they are reset
        // before the scene is built.
        BoidManager.mode_2d = true;
        BoidManager.mode_analysis = false;
        BoidManager.mode_connectivity = false;
        BoidManager m = Program.BuildScene();
        // One frame runs every Start, so the boid array and the lines and balls under the parents
        // exist by the time the tests read them.
        Engine.Step();
        return m;
    }

    // A fresh scene with only the given rules on and the boids still on a grid 40 apart, out of each other's sight.
    static BoidManager Scene(bool rule1 = false, bool rule2 = false, bool rule3 = false)
    {
        BoidManager m = Fresh();
        BoidRuleManager rule = m.GetComponent<BoidRuleManager>();
        rule.rule1 = rule1;
        rule.rule2 = rule2;
        rule.rule3 = rule3;
        // Ten boids to a row: boid i sits at x = -180+40*(i%10) and z = -80+40*(i/10), so boid 23
        // is at (-60, 0, 0), and the grid spans x from -180 to 180 and z from -80 to 80.
        for(int i=0; i<m.pop; i++) Place(m.boid[i], new Vector3(-180+40*(i%10), 0, -80+40*(i/10)));
        return m;
    }

    static void Place(SingleBoid b, Vector3 pos, Vector3 vel = default)
    {
        // Both the transform and pos are set, so the two agree before the next frame.
        b.transform.position = b.pos = pos;
        b.SetVelocity(vel);
    }

    // Boids 0 to n-1 in a row 30 apart, each in sight of the next only, handed to the cluster analysis with a
    // minimum cluster of 5.
    static BoidClusterAnalysis Chain(BoidManager m, int n)
    {
        for(int i=0; i<n; i++) Place(m.boid[i], new Vector3(30*i, 0, 150));
        BoidClusterAnalysis ana = m.GetComponent<BoidClusterAnalysis>();
        ana.SetBoid(m);
        ana.SetMinimumPop(5);
        return ana;
    }

    static void Press(KeyCode key, int frames = 1)
    {
        Input.PressKey(key);
        for(int i=0; i<frames; i++) Engine.Step();
    }

    static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");

    /// <summary>
    /// Counts inactive objects too, unlike Program.Shown, so it gives how many objects were made
    /// under the parent.
    /// </summary>
    static int Under(string parent) => Engine.scene.Count(g => g.transform.parent == GameObject.Find(parent).transform);

    [Fact]
    public void StartMakesTheBoidsALinePerPairAndABallPerBoidAndScattersTheBoids()
    {
        BoidManager m = Fresh();
        Assert.Equal(50, m.boid.Length);
        Assert.All(m.boid, b => Assert.Same(GameObject.Find("ParentBoid").transform, b.transform.parent));
        // One line per unordered pair: 50*49/2 = 1225.
        Assert.Equal(50*49/2, Under("ParentConnection"));
        Assert.Equal(50, Under("ParentClusterBall"));
        Assert.All(m.boid, b => {
            Assert.InRange(b.pos.x, -200, 200);
            Assert.InRange(b.pos.z, -200, 200);
            Assert.NotEqual(0, Vector3.Magnitude(b.vel));
        });
        // Fifty distinct x values show that the boids were scattered rather than left at one spot.
        Assert.Equal(50, m.boid.Select(b => b.pos.x).Distinct().Count());
    }

    [Fact]
    public void BoidsBounceOnlyOnTheWayOutThroughAWallKeepUnderTopSpeedAndFly()
    {
        BoidManager m = Scene();
        // (120, 0, 90) has length 150. The expected (-80, 0, 60) flips x and brings the length to
        // 100. One physics step of 0.02 then gives x = 250-80*0.02 = 248.4 and z = 60*0.02 = 1.2,
        // while y goes from 30 to 0.
        Place(m.boid[0], new Vector3(250, 30, 0), new Vector3(120, 0, 90));
        // Boid 1 is also past a wall but is moving inwards, so its velocity is expected to stay
        // unchanged.
        Place(m.boid[1], new Vector3(-250, 0, 150), new Vector3(50, 0, 0));
        Engine.Step();
        Near(new Vector3(-80, 0, 60), m.boid[0].vel);
        Near(new Vector3(248.4f, 0, 1.2f), m.boid[0].transform.position);
        Near(new Vector3(50, 0, 0), m.boid[1].vel);
    }

    [Fact]
    public void CohesionTurnsTwoBoidsInSightTowardsEachOther()
    {
        BoidManager m = Scene(rule1: true);
        Place(m.boid[0], new Vector3(0, 0, 150));
        Place(m.boid[1], new Vector3(20, 0, 150));
        Engine.Step();
        // The boids are 20 apart with no velocity, and each gains a tenth of the gap, 20/10 = 2,
        // towards the other.
        Near(new Vector3(2, 0, 0), m.boid[0].vel);
        Near(new Vector3(-2, 0, 0), m.boid[1].vel);
    }

    [Fact]
    public void SeparationTurnsTwoBoidsInsideNeighborSpaceApart()
    {
        BoidManager m = Scene(rule2: true);
        Place(m.boid[0], new Vector3(0, 0, 150));
        Place(m.boid[1], new Vector3(6, 0, 150));
        Engine.Step();
        // The boids are 6 apart, and each is pushed 6*5 = 30 away from the other.
        Near(new Vector3(-30, 0, 0), m.boid[0].vel);
        Near(new Vector3(30, 0, 0), m.boid[1].vel);
    }

    [Fact]
    public void AlignmentBringsTwoVelocitiesCloser()
    {
        BoidManager m = Scene(rule3: true);
        Place(m.boid[0], new Vector3(0, 0, 150), new Vector3(10, 0, 0));
        Place(m.boid[1], new Vector3(20, 0, 150), new Vector3(0, 0, 10));
        Engine.Step();
        // Boid 0 moves a hundredth of the way to boid 1: (10,0,0)+(-10,0,10)*0.01 = (9.9,0,0.1).
        // Boid 1 then aligns with boid 0's new velocity: (0,0,10)+(9.9,0,-9.9)*0.01 =
        // (0.099,0,9.901). So the boids are expected to be updated one after another, in place.
        Near(new Vector3(9.9f, 0, 0.1f), m.boid[0].vel);
        Near(new Vector3(0.099f, 0, 9.901f), m.boid[1].vel);
    }

    [Fact]
    public void ABoidThatSeesNoOtherKeepsItsVelocity()
    {
        BoidManager m = Scene(true, true, true);
        Place(m.boid[0], new Vector3(0, 0, 150), new Vector3(10, 0, 5));
        Engine.Step();
        Near(new Vector3(10, 0, 5), m.boid[0].vel);
    }

    [Fact]
    public void KeyIGivesEveryBoidANewPositionAndVelocity()
    {
        BoidManager m = Scene();
        // Alpha3 is down in the same frame as I, so 3D mode is on when the new positions are
        // given, and y is expected above 0.
        Input.PressKey(KeyCode.Alpha3);
        Press(KeyCode.I);
        Assert.All(m.boid, b => {
            Assert.InRange(b.pos.y, 1e-6f, 200);
            Assert.NotEqual(0, Vector3.Magnitude(b.vel));
        });
    }

    [Fact]
    public void KeyAShowsABallOverEachClusterAndCountsTheStreaksTogether()
    {
        BoidManager m = Scene();
        Chain(m, 5);
        // The key is down only on the first of the 11 frames.
        Press(KeyCode.A, 11);
        GameObject ball = Assert.Single(Program.Shown("ParentClusterBall"));
        // The five boids sit at x 0 to 120, so the centre is at x 60. The farthest boid is 60 from
        // it, which makes the diameter 120.
        Near(new Vector3(60, 0, 150), ball.transform.position);
        Near(new Vector3(120, 120, 120), ball.transform.localScale);
        // After 11 frames, the pair 0 and 4 at the ends of the chain has a streak of 10.
        Assert.Equal(10, m.GetComponent<BoidClusterAnalysis>().friends_history[0][4]);
        Press(KeyCode.A, 2);
        Assert.Empty(Program.Shown("ParentClusterBall"));
    }

    [Fact]
    public void KeyCShowsALineBetweenEachPairInSight()
    {
        BoidManager m = Scene();
        Place(m.boid[0], new Vector3(0, 0, 150));
        // The boids are sqrt(12*12+16*16) = 20 apart. The line sits at the midpoint, is 20 long on
        // z and 0.5 thick, and points along (12, 16)/20 = (0.6, 0, 0.8).
        Place(m.boid[1], new Vector3(12, 0, 166));
        Press(KeyCode.C, 2);
        GameObject line = Assert.Single(Program.Shown("ParentConnection"));
        Near(new Vector3(6, 0, 158), line.transform.position);
        Near(new Vector3(0.5f, 0.5f, 20), line.transform.localScale);
        // The line's rotation turns the z axis to the direction from boid 0 to boid 1.
        Quaternion q = line.transform.rotation;
        // This is the third column of q's rotation matrix, the direction q turns the z axis to.
        Near(new Vector3(0.6f, 0, 0.8f), new Vector3(2*(q.x*q.z+q.w*q.y), 2*(q.y*q.z-q.w*q.x), 1-2*(q.x*q.x+q.y*q.y)));
        Press(KeyCode.C, 2);
        Assert.Empty(Program.Shown("ParentConnection"));
    }

    [Fact]
    public void Keys3And2SwitchTo3DAndBackTo2D()
    {
        BoidManager m = Scene();
        Press(KeyCode.Alpha3);
        Place(m.boid[0], new Vector3(0, 50, 150));
        Engine.Step();
        Assert.Equal(50, m.boid[0].pos.y);
        Press(KeyCode.Alpha2);
        Assert.Equal(0, m.boid[0].pos.y);
    }

    [Fact]
    public void ClustersChainThroughMiddleBoidsAndLeaveOutGroupsUnderTheMinimum()
    {
        BoidManager m = Scene();
        BoidClusterAnalysis ana = Chain(m, 6);
        // Four boids in a second row, 30 apart, form a group under the minimum of 5, so they get
        // no cluster.
        for(int i=6; i<10; i++) Place(m.boid[i], new Vector3(30*(i-6), 0, -150));
        ana.CountCluster();
        Assert.Equal(1, ana.csum);
        Assert.Equal(6, ana.cpop[0]);
        // The centre of x 0 to 150 is 75, and the end boids are 75 from it, which gives the
        // radius.
        Near(new Vector3(75, 0, 150), ana.cog[0]);
        Assert.Equal(75, ana.rad[0], 3);
        // Boid 10 is still alone on the grid, so it also gets -1.
        Assert.Equal(new[]{0, 0, 0, 0, 0, 0, -1, -1, -1, -1, -1}, ana.cluster_id.Take(11));
    }

    [Fact]
    public void AFriendshipIsCountedOnceAtTenFramesAndEndsWhenThePairParts()
    {
        BoidManager m = Scene();
        BoidClusterAnalysis ana = Chain(m, 6);
        ana.InitFriendsHistory(m);
        Assert.All(ana.friends_history, row => Assert.Equal(new int[50], row));
        int[] made = new int[12];
        for(int f=0; f<12; f++){
            ana.CountCluster();
            // Each pair's count grows by one per frame. On the tenth call, all 15 pairs reach 10
            // and are counted once.
            made[f] = ana.UpdFriendsHistory(10);
        }
        // The 15 pairs of the six boids.
        Assert.Equal(new[]{0, 0, 0, 0, 0, 0, 0, 0, 0, 15, 0, 0}, made);
        // Moving boid 5 away ends its pairs, so their streaks go back to 0 in both directions.
        // Pairs still together keep counting: 12+1 = 13.
        Place(m.boid[5], new Vector3(0, 0, -150));
        ana.CountCluster();
        ana.UpdFriendsHistory(10);
        Assert.Equal(13, ana.friends_history[0][4]);
        Assert.Equal(0, ana.friends_history[0][5]);
        Assert.Equal(0, ana.friends_history[5][0]);
    }
}
