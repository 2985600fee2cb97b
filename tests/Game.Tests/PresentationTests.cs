/*
 * Drives each small presentation component through the test frame loop and checks the state it
 * leaves behind: shader floats, bloom intensity, render queues, transform angles and positions,
 * particle velocities, mesh bounds, audio and image fill. Each test builds bare objects through
 * On, fills public fields directly or private ones through Set, then advances time with RunFrame
 * or RunSeconds and asserts at chosen moments. The expected numbers are worked from each
 * component's timings and speeds, so changing a duration or rate in a component means recomputing
 * the values here.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The small presentation components: each one on an object of its own, as a scene or prefab holds it, run on the
/// frame loop (a frame is 1/30 s).
/// </summary>
public class PresentationTests : GameTest
{
    /// <summary>
    /// Creates a fresh object with the given name and adds T. The tests later read components they
    /// never add, such as Renderer, SpriteRenderer or ParticleSystem, so those are expected to be
    /// present once T is on the object.
    /// </summary>
    static T On<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    [Fact]
    public void CubeDissolveDissolvesOverOneAndAHalfSecondsFadesTheGlowAndHandsOnToTheFight()
    {
        // A started gameplay scene provides the main camera with FastBloom that the dissolve
        // drives, so it must exist before the cube's first frame.
        BootFirstScene(1f);
        var scene = new GameplayScene();
        scene.Start();
        CubeDissolve cube = On<CubeDissolve>("DissolveCube");
        // One frame lets the cube's start code run before the dissolve is triggered.
        EngineLoop.RunFrame();
        FastBloom bloom = Camera.main.GetComponent<FastBloom>();
        Material material = cube.GetComponent<Renderer>().material;

        cube.DissolveCube();
        Assert.Equal(2.5f, bloom.intensity);
        Assert.Equal(0f, material.GetFloat("_Amount"));
        // At 0.75 s of a 1.5 s dissolve the amount is 0.75 / 1.5 = 0.5, while the glow is still at
        // its full 2.5.
        EngineLoop.RunSeconds(0.75f);
        Assert.Equal(0.5, material.GetFloat("_Amount"), 0.05);
        Assert.Equal(2.5f, bloom.intensity);
        // At 1.25 s the glow, fading from 1 s over 0.5 s, is part of the way down.
        EngineLoop.RunSeconds(0.5f);
        Assert.InRange(bloom.intensity, 0.1f, 2.4f); // the glow fades from 1 s over 0.5 s
        // At 1.55 s the 1.5 s dissolve has finished, so the amount is 1 and the cube is switched
        // off.
        EngineLoop.RunSeconds(0.3f);

        Assert.Equal(1f, material.GetFloat("_Amount"));
        Assert.False(cube.gameObject.activeSelf);
        // By 2.05 s the glow's fade, ending at 1.5 s, is over and intensity is 0.
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(0f, bloom.intensity);
        // No logged line may mention an exception across the whole run, including the frames after
        // the cube is deactivated.
        Assert.DoesNotContain(Debug.Lines, l => l.Contains("Exception"));
    }

    [Fact]
    public void MeshFadeGUIsButtonStartsMeshFadeInsRiseWhichFollowsTheTargetAndStopsAboveTheMesh()
    {
        // A mesh 2 high centred at y 1, a 0.5 margin (3 to cover) and 1 unit a second.
        GameObject target = new GameObject("Statue");
        target.AddComponent<MeshFilter>().mesh.bounds = new Bounds(new Vector3(0, 1, 0), new Vector3(1, 2, 1));
        MeshFadeIn fade = target.AddComponent<MeshFadeIn>();
        fade.m_target = target;
        fade.m_fadeTime = 1f;
        fade.m_material = new Material();
        On<MeshFadeGUI>("FadeTest").m_target = target;
        EngineLoop.RunFrame();
        // The margin reaches the material on the first frame, before any click.
        Assert.Equal(0.5f, fade.m_material.GetFloat("_FadeMargin"));
        Assert.Equal(-0.5f, fade.m_material.GetFloat("_YPos")); // y + centre + (0 - 3 / 2)

        // Screen y counts up from the bottom while GUI rects count down from the top, so a screen
        // y of height - 30 is GUI y 30, inside the button.
        Input.SetMouse(new Vector3(50, Screen.height - 30), false, true); // inside the button at (10, 10, 80, 30)
        EngineLoop.RunFrame();
        // One second at 1 unit a second moves the value from -0.5 to 0.5.
        EngineLoop.RunSeconds(1f);
        Assert.Equal(0.5f, fade.m_material.GetFloat("_YPos"), 1);
        // Moving the target 10 up shifts the next frame's value by 10, so the rise is measured
        // from the target's current position each frame, not from a fixed start.
        target.transform.position = new Vector3(0, 10, 0);
        EngineLoop.RunFrame();
        Assert.Equal(10.5f, fade.m_material.GetFloat("_YPos"), 1);

        // Three more seconds would carry the rise past the padded height of 3, so it stops at 10 +
        // 1 + (3 - 1.5) = 12.5; the upper bound leaves room for one frame's step of 1/30.
        EngineLoop.RunSeconds(3f);
        float top = fade.m_material.GetFloat("_YPos");
        Assert.InRange(top, 12.5f, 12.54f); // 10 + 1 + (3 - 1.5): stopped once past the padded height
        // A further second leaves the value unchanged, which shows the rise stopped rather than
        // slowed.
        EngineLoop.RunSeconds(1f);
        Assert.Equal(top, fade.m_material.GetFloat("_YPos"));

        Input.SetMouse(new Vector3(500, 500), false, true); // a click elsewhere presses nothing
        EngineLoop.RunSeconds(1f);
        Assert.Equal(top, fade.m_material.GetFloat("_YPos"));
    }

    [Fact]
    public void RenderQueueComponentsSetTheirMaterialsQueueAtStart()
    {
        // Eyes gets a SkinnedMeshRenderer whose material takes this level; Body's renderer is
        // never handled by a queue component.
        RenderAfterInvis skin = On<RenderAfterInvis>("Eyes");
        skin.level = 3100;
        SkinnedMeshRenderer other = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
        RenderBeforeInvis sprite = On<RenderBeforeInvis>("Shadow");
        // With spriteRenderer set, the component works on the SpriteRenderer; Badge leaves it
        // false and takes the Image path.
        sprite.spriteRenderer = true;
        // Preset to 3000 so that reading 2000 afterwards shows the component changed it.
        sprite.GetComponent<SpriteRenderer>().material.renderQueue = 3000;
        RenderBeforeInvis image = On<RenderBeforeInvis>("Badge");
        image.gameObject.AddComponent<Image>().material = new Material { renderQueue = 3000 };
        // The canvas variant reaches every Image beneath it, so three children are checked.
        CanvasRenderBeforeInvis canvas = On<CanvasRenderBeforeInvis>("Canvas");
        Image[] images = Enumerable.Range(0, 3).Select(i =>
        {
            var go = new GameObject("Image" + i);
            go.transform.SetParent(canvas.transform, false);
            Image im = go.AddComponent<Image>();
            im.material = new Material { renderQueue = 3000 };
            return im;
        }).ToArray();
        SetRenderQueue queue = On<SetRenderQueue>("Glow");
        queue.level = 3500;

        // One frame runs every Start, which is where the queues are applied.
        EngineLoop.RunFrame();

        Assert.Equal(3100, skin.GetComponent<SkinnedMeshRenderer>().material.renderQueue);
        // The untouched body also reads 2000, which is why the other materials are preset to 3000.
        Assert.Equal(2000, other.material.renderQueue);
        Assert.Equal(2000, sprite.GetComponent<SpriteRenderer>().material.renderQueue);
        Assert.Equal(2000, image.GetComponent<Image>().material.renderQueue);
        Assert.All(images, im => Assert.Equal(2000, im.material.renderQueue));
        Assert.Equal(3500, queue.GetComponent<Image>().material.renderQueue);
    }

    [Fact]
    public void DizzyEyeSpinLoopsItsOneSecondTurnOnZEndlessly()
    {
        DizzyEyeSpin eye = On<DizzyEyeSpin>("DizzyEye");
        // Non-zero x and y check that the spin leaves them alone.
        eye.transform.localEulerAngles = new Vector3(10, 20, 0);
        EngineLoop.RunSeconds(0.5f);
        Vector3 half = eye.transform.localEulerAngles;
        Assert.InRange(half.z, 60f, 300f);                                 // half a second turns it well round, not by a degree

        // Three seconds is three whole one-second turns, so z comes back to its half-second value.
        EngineLoop.RunSeconds(3f);

        Assert.Equal(half.z, eye.transform.localEulerAngles.z, 1);
        Assert.Equal(10f, eye.transform.localEulerAngles.x, 1);
        Assert.Equal(20f, eye.transform.localEulerAngles.y, 1);
    }

    [Fact]
    public void GearSpinnerTurnsAFullCircleOnYEveryFourSeconds()
    {
        GearSpinner gear = On<GearSpinner>("Gear");
        // A quarter turn per second: 90° after 1 s, 270° after 3 s, and 450° after 5 s wraps to
        // 90; the 5° tolerance allows for frame steps.
        EngineLoop.RunSeconds(1f);
        Assert.Equal(90, gear.transform.eulerAngles.y, 5.0);
        EngineLoop.RunSeconds(2f);
        Assert.Equal(270, gear.transform.eulerAngles.y, 5.0);
        EngineLoop.RunSeconds(2f);
        Assert.Equal(90, gear.transform.eulerAngles.y, 5.0);
    }

    [Fact]
    public void HoverBoardBobsUpAndBackEndlesslyAndHoldsWhilePaused()
    {
        HoverBoard board = On<HoverBoard>("HoverBoard");
        float highest = 0;
        // Thirty frames is one second; the board must have risen off 0 without passing 0.5.
        for (int i = 0; i < 30; i++)
        {
            EngineLoop.RunFrame();
            highest = Mathf.Max(highest, board.transform.localPosition.y);
        }
        Assert.InRange(highest, 0.01f, 0.5f);

        // While paused the position holds for 2 s; Play resumes the bob from there.
        board.Pause();
        float held = board.transform.localPosition.y;
        EngineLoop.RunSeconds(2f);
        Assert.Equal(held, board.transform.localPosition.y);
        board.Play();

        // A bob is 2 or 3 s up and as long down; each ends back at 0 and the next one starts.
        bool landed = false, rose = false;
        // Twelve seconds covers at least two bobs of 4 to 6 s each, so a landing at 0 followed by
        // a new rise must both be seen.
        for (int i = 0; i < 30 * 12; i++)
        {
            EngineLoop.RunFrame();
            float y = board.transform.localPosition.y;
            Assert.InRange(y, 0f, 0.5f);
            if (y < 0.001f) landed = true;
            else if (landed && y > 0.01f) rose = true;
        }
        Assert.True(landed && rose);
    }

    [Fact]
    public void ParticleAttractorSendsEveryParticleTowardTheAttractorAtSpeedTen()
    {
        ParticleAttractor attractor = On<ParticleAttractor>("ScoreParticles");
        Transform target = new GameObject("Target").transform;
        target.position = new Vector3(0, 5, 0);
        // Set assigns the private Attractor field by its name.
        Set(attractor, "Attractor", target);
        ParticleSystem system = attractor.GetComponent<ParticleSystem>();
        // One particle sits straight below the target; the other is to its side and already moving
        // down.
        system.SetParticles(new[]
        {
            new ParticleSystem.Particle { position = new Vector3(0, 1, 0) },
            new ParticleSystem.Particle { position = new Vector3(3, 5, 0), velocity = new Vector3(0, -1, 0) },
        }, 2);

        EngineLoop.RunFrame();

        var particles = new ParticleSystem.Particle[4];
        // A buffer of 4 returning 2 shows no particles were added or removed.
        Assert.Equal(2, system.GetParticles(particles));
        // (0,5) - (0,1) = (0,4), normalised and scaled by 10, gives (0,10); for the second, (-3,0)
        // gives (-10,0), replacing its old velocity rather than adding to it.
        Assert.Equal(new Vector3(0, 10, 0), particles[0].velocity);
        Assert.Equal(new Vector3(-10, 0, 0), particles[1].velocity);
    }

    [Fact]
    public void MeshBoundIncreaserCentresAndFivefoldsTheMeshBounds()
    {
        MeshBoundIncreaser single = On<MeshBoundIncreaser>("Prop");
        // The mesh bounds have centre (1,2,3) and size (1,2,3); after Start the centre is zero and
        // the size five times larger, (5,10,15).
        single.gameObject.AddComponent<MeshFilter>().mesh.bounds = new Bounds(new Vector3(1, 2, 3), new Vector3(1, 2, 3));
        // Rig has no mesh of its own; the component reaches the child's, whose size (2,2,2)
        // becomes (10,10,10).
        MeshBoundIncreaser parent = On<MeshBoundIncreaser>("Rig");
        var limb = new GameObject("Limb");
        limb.transform.SetParent(parent.transform, false);
        limb.AddComponent<MeshFilter>().mesh.bounds = new Bounds(new Vector3(0, 1, 0), new Vector3(2, 2, 2));

        EngineLoop.RunFrame();

        Bounds prop = single.GetComponent<MeshFilter>().mesh.bounds;
        Assert.Equal(Vector3.zero, prop.center);
        Assert.Equal(new Vector3(5, 10, 15), prop.size);
        Bounds child = limb.GetComponent<MeshFilter>().mesh.bounds;
        Assert.Equal(Vector3.zero, child.center);
        Assert.Equal(new Vector3(10, 10, 10), child.size);
    }

    [Fact]
    public void TriceratonFighterPlaysTheThrusterOnItsAnimationEvent()
    {
        TriceratonFighter fighter = On<TriceratonFighter>("TriceratonFighter");
        // One frame lets the fighter's start code run before the event fires.
        EngineLoop.RunFrame();

        fighter.SendMessage("PlaySFX"); // as the clip's event calls it

        Assert.True(AudioController.IsPlaying("sfx_triceraton_thurster"));
    }

    [Fact]
    public void ZoneTimerDrainsItsFillOverTheZonesLifetimeAndStopsEmpty()
    {
        ZoneTimer timer = On<ZoneTimer>("ZoneFrame");
        var full = new GameObject("Full");
        full.transform.SetParent(timer.transform, false);
        // The fill image sits on a child named Full under the timer.
        Image fill = full.AddComponent<Image>();
        EngineLoop.RunFrame();
        EngineLoop.RunSeconds(1f);
        Assert.Equal(1f, fill.fillAmount); // nothing drains before Init

        // Init(2) starts a 2 s drain: after 1 s the fill is 1 - 1/2 = 0.5, and after 3 s it stops
        // at 0 instead of going negative.
        timer.Init(2f);
        EngineLoop.RunSeconds(1f);
        Assert.Equal(0.5f, fill.fillAmount, 2);
        EngineLoop.RunSeconds(2f);
        Assert.Equal(0f, fill.fillAmount);
    }
}
