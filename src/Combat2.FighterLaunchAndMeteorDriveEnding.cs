/*
 * Plays scripted combat cutscenes around the ship in a ShipCombat. The fighter methods turn fixed
 * points into positions through ConvertCameraSequenceVector for that ship, fetch one
 * "MolochHeavyBomber" effect object per path, and hand each one to an iTween path tween. The
 * attack method also starts GenerateFighterFireSpecial3 coroutines so the fighters fire while they
 * move. The meteor ending stops any tween on the ship model and eases it a short way forward. Each
 * method is a coroutine that does all its work on its first step and never yields a frame, so
 * motion after that comes from iTween and the started coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class Combat2 : MonoBehaviour
{
    /// <summary>
    /// Launches three waves of four bombers, 0.5 s apart. Each of the four paths carries one bomber
    /// per wave, so a wave retraces the same curves as the one before it.
    /// </summary>
    public IEnumerator HardcodedFighterLaunch(ShipCombat c, ActionSeqData seqData)
    {
        // This check belongs to an iterator body, so it runs only when the coroutine is first
        // advanced, for example by StartCoroutine, and not when the method is called. A null ship
        // or sequence ends it before anything is spawned.
        if (c == null || seqData == null)
        {
            yield break;
        }
        // Each path has four control points, which iTween follows as a curve. The first point is
        // also where the bomber is spawned, so it does not jump when its tween starts. For this
        // path z rises from about -0.38 to 5.56 in the sequence frame, so the flight runs mostly
        // along +z there.
        Vector3[] path = new Vector3[]
        {
            ConvertCameraSequenceVector(c,new Vector3(0.0003046989f, 0.1194651f, -0.3827878f)),
            ConvertCameraSequenceVector(c,new Vector3(-0.06588356f, 0.1299017f, 0.6587427f)),
            ConvertCameraSequenceVector(c,new Vector3(-0.2608809f, 0.3175993f, 2.504645f)),
            ConvertCameraSequenceVector(c,new Vector3(-1.097008f, -1.455982f, 5.563959f))
        };
        Vector3[] path1 = new Vector3[]
        {
            ConvertCameraSequenceVector(c,new Vector3(0.02145682f, 0.04847345f, -0.01509956f)),
            ConvertCameraSequenceVector(c,new Vector3(-0.02206443f, 0.06194565f, 1.015117f)),
            ConvertCameraSequenceVector(c,new Vector3(0.3461211f, -0.0691458f, 2.756126f)),
            ConvertCameraSequenceVector(c,new Vector3(-0.2360523f, -0.7351384f, 6.738425f))
        };
        Vector3[] path2 = new Vector3[]
        {
            ConvertCameraSequenceVector(c,new Vector3(0.2971206f, -0.1020345f, -0.245636f)),
            ConvertCameraSequenceVector(c,new Vector3(0.2406559f, -0.1198393f, 0.7780906f)),
            ConvertCameraSequenceVector(c,new Vector3(0.01004803f, -0.2752435f, 3.11846f)),
            ConvertCameraSequenceVector(c,new Vector3(0.5626476f, 0.9889214f, 5.666695f))
        };
        Vector3[] path3 = new Vector3[]
        {
            ConvertCameraSequenceVector(c,new Vector3(-0.3125722f, -0.102363f, -0.2579047f)),
            ConvertCameraSequenceVector(c,new Vector3(-0.14265f, -0.104046f, 0.7601355f)),
            ConvertCameraSequenceVector(c,new Vector3(0.7243535f, -0.009878874f, 2.591536f)),
            ConvertCameraSequenceVector(c,new Vector3(-0.735862f, 1.684914f, 5.377687f))
        };
        // First wave. Each bomber spawns at the start of its path with the ship's current
        // rotation, then is activated before its tween is attached. The float passed to
        // GetFxObject equals the tween time that object gets below.
        GameObject go = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path[0], c.go.transform.rotation, 4.5f);
        go.SetActive(true);
        GameObject go1 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path1[0], c.go.transform.rotation, 5.0f);
        go1.SetActive(true);
        GameObject go2 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path2[0], c.go.transform.rotation, 4.5f);
        go2.SetActive(true);
        GameObject go3 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path3[0], c.go.transform.rotation, 4.6f);
        go3.SetActive(true);
        // A new Hashtable is built for every tween. Hashtable.Add throws ArgumentException on a
        // key that is already present, so adding to the previous table again would fail at
        // "easeType". A fresh table also keeps keys such as "delay" from leaking into the next
        // call.
        Hashtable args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.5f);
        args.Add("path", path);
        // With orientToPath the bomber turns to face along the curve, replacing the spawn rotation
        // taken from the ship as soon as the tween moves it.
        args.Add("orientToPath", true);
        iTween.MoveTo(go, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 5.0f);
        args.Add("path", path1);
        args.Add("orientToPath", true);
        iTween.MoveTo(go1, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.5f);
        args.Add("path", path2);
        args.Add("orientToPath", true);
        iTween.MoveTo(go2, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.6f);
        args.Add("path", path3);
        args.Add("orientToPath", true);
        iTween.MoveTo(go3, args);
        // Second wave. It uses the same four start points and times as the first, but each tween
        // has a 0.5 s delay. Until then these bombers sit where the first wave started, for
        // example go4 leaves at 0.5 s and arrives at 5.0 s.
        GameObject go4 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path[0], c.go.transform.rotation, 4.5f);
        go4.SetActive(true);
        GameObject go5 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path1[0], c.go.transform.rotation, 5.0f);
        go5.SetActive(true);
        GameObject go6 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path2[0], c.go.transform.rotation, 4.5f);
        go6.SetActive(true);
        GameObject go7 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path3[0], c.go.transform.rotation, 4.6f);
        go7.SetActive(true);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.5f);
        args.Add("path", path);
        args.Add("delay", 0.5f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go4, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 5.0f);
        args.Add("path", path1);
        args.Add("delay", 0.5f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go5, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.5f);
        args.Add("path", path2);
        args.Add("delay", 0.5f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go6, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.6f);
        args.Add("path", path3);
        args.Add("delay", 0.5f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go7, args);
        // Third wave, delayed 1.0 s. go9 on path1 takes 5.0 s, so it arrives at 1.0 + 5.0 = 6.0 s,
        // the latest arrival in this launch.
        GameObject go8 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path[0], c.go.transform.rotation, 4.5f);
        go8.SetActive(true);
        GameObject go9 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path1[0], c.go.transform.rotation, 5.0f);
        go9.SetActive(true);
        GameObject go10 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path2[0], c.go.transform.rotation, 4.5f);
        go10.SetActive(true);
        GameObject go11 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path3[0], c.go.transform.rotation, 4.6f);
        go11.SetActive(true);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.5f);
        args.Add("path", path);
        args.Add("delay", 1.0f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go8, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 5.0f);
        args.Add("path", path1);
        args.Add("delay", 1.0f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go9, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.5f);
        args.Add("path", path2);
        args.Add("delay", 1.0f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go10, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.6f);
        args.Add("path", path3);
        args.Add("delay", 1.0f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go11, args);
    }
    /// <summary>
    /// Ends the Meteor Drive scene by easing the ship model 0.5 units along its own forward axis
    /// over 1 s. It does not wait for that motion to finish.
    /// </summary>
    public IEnumerator HardcodedMeteorDriveEndingScene(ShipCombat c)
    {
        if (c == null)
        {
            yield break;
        }
        GameObject shipModel = c.go;
        // Stopping the ship's running tweens first keeps an earlier move from fighting this one on
        // the same transform.
        iTween.Stop(shipModel);
        Hashtable args = new Hashtable();
        // This uses the ease name as a string, which iTween also accepts, while the fighter tweens
        // pass the EaseType enum.
        args.Add("easeType", "easeOutCubic");
        // The target is worked out once, from the position and facing at call time. For example, a
        // ship at (0,0,0) facing +z ends at (0,0,0.5), even if it turns during the second that
        // follows.
        args.Add("position", shipModel.transform.position + shipModel.transform.forward * 0.5f);
        args.Add("time", 1.0f);
        iTween.MoveTo(shipModel, args);
    }
    /// <summary>
    /// Same pattern as HardcodedFighterLaunch with other paths, and only two waves. The second wave is delayed
    /// by 0.8 s.
    /// </summary>
    public IEnumerator HardcodedFighterLaunch2(ShipCombat c, ActionSeqData seqData)
    {
        if (c == null || seqData == null)
        {
            yield break;
        }
        // These paths end much nearer than in HardcodedFighterLaunch. This one ends at z about
        // 1.84, and path3 at about 3.38. path1's end shares its y and z (-0.7351384, 6.738425)
        // with path1 of the first launch but has x on the other side.
        Vector3[] path = new Vector3[]
        {
            ConvertCameraSequenceVector(c,new Vector3(-0.1867687f, 0.02314335f, -0.05443314f)),
            ConvertCameraSequenceVector(c,new Vector3(-0.601801f, 0.2263865f, 0.840337f)),
            ConvertCameraSequenceVector(c,new Vector3(-0.0180037f, -0.1230243f, 2.074714f)),
            ConvertCameraSequenceVector(c,new Vector3(1.097008f, -0.03472131f, 1.843003f))
        };
        Vector3[] path1 = new Vector3[]
        {
            ConvertCameraSequenceVector(c,new Vector3(0.2170997f, -0.02714637f, -0.05859037f)),
            ConvertCameraSequenceVector(c,new Vector3(0.2574242f, 0.2987969f, 0.3962573f)),
            ConvertCameraSequenceVector(c,new Vector3(-0.3292663f, 0.1291f, 1.820814f)),
            ConvertCameraSequenceVector(c,new Vector3(1.761709f, -0.7351384f, 6.738425f))
        };
        Vector3[] path2 = new Vector3[]
        {
            ConvertCameraSequenceVector(c,new Vector3(-0.1867687f, -0.02099866f, -0.4868241f)),
            ConvertCameraSequenceVector(c,new Vector3(-0.2428531f, -0.04295531f, -0.067502f)),
            ConvertCameraSequenceVector(c,new Vector3(-0.006332636f, 0.3827431f, 0.8481736f)),
            ConvertCameraSequenceVector(c,new Vector3(-1.191929f, -0.4105741f, 4.513988f))
        };
        Vector3[] path3 = new Vector3[]
        {
            ConvertCameraSequenceVector(c,new Vector3(0.1839468f, -0.02714637f, -0.3408363f)),
            ConvertCameraSequenceVector(c,new Vector3(0.1936098f, 0.02160966f, 0.07514858f)),
            ConvertCameraSequenceVector(c,new Vector3(0.5003561f, 0.3688711f, 1.174777f)),
            ConvertCameraSequenceVector(c,new Vector3(-1.699736f, -1.261914f, 3.377398f))
        };
        // First wave of four, with no delay. The GetFxObject floats again match each tween's time
        // (4.5, 5.0, 4.5, 4.6).
        GameObject go = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path[0], c.go.transform.rotation, 4.5f);
        go.SetActive(true);
        GameObject go1 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path1[0], c.go.transform.rotation, 5.0f);
        go1.SetActive(true);
        GameObject go2 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path2[0], c.go.transform.rotation, 4.5f);
        go2.SetActive(true);
        GameObject go3 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path3[0], c.go.transform.rotation, 4.6f);
        go3.SetActive(true);
        Hashtable args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.5f);
        args.Add("path", path);
        args.Add("orientToPath", true);
        iTween.MoveTo(go, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 5.0f);
        args.Add("path", path1);
        args.Add("orientToPath", true);
        iTween.MoveTo(go1, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.5f);
        args.Add("path", path2);
        args.Add("orientToPath", true);
        iTween.MoveTo(go2, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.6f);
        args.Add("path", path3);
        args.Add("orientToPath", true);
        iTween.MoveTo(go3, args);
        // Second and last wave, sent from the same start points 0.8 s later. go5 on path1 arrives
        // at 0.8 + 5.0 = 5.8 s.
        GameObject go4 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path[0], c.go.transform.rotation, 4.5f);
        go4.SetActive(true);
        GameObject go5 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path1[0], c.go.transform.rotation, 5.0f);
        go5.SetActive(true);
        GameObject go6 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path2[0], c.go.transform.rotation, 4.5f);
        go6.SetActive(true);
        GameObject go7 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path3[0], c.go.transform.rotation, 4.6f);
        go7.SetActive(true);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.5f);
        args.Add("path", path);
        args.Add("delay", 0.8f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go4, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 5.0f);
        args.Add("path", path1);
        args.Add("delay", 0.8f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go5, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.5f);
        args.Add("path", path2);
        args.Add("delay", 0.8f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go6, args);
        args = new Hashtable();
        args.Add("easeType", iTween.EaseType.easeInOutSine);
        args.Add("time", 4.6f);
        args.Add("path", path3);
        args.Add("delay", 0.8f);
        args.Add("orientToPath", true);
        iTween.MoveTo(go7, args);
    }
    /// <summary>
    /// Sends fighters past the ship c and makes them fire. isMissiles picks between two setups.
    /// With missiles, three bombers fly and the ship is also turned 90 degrees. With cannons, four
    /// bombers fly and the ship keeps its facing.
    /// </summary>
    public IEnumerator HardcodedFighterAttack(ShipCombat c, ActionSeqData seqData, bool isMissiles)
    {
        if (c == null || seqData == null)
        {
            yield break;
        }
        // The missile paths start at x between about -3.4 and -4.6 and y up to about 3.8, then end
        // at x between about 2.0 and 6.2. They sweep along +x in the sequence frame and drop
        // toward y about 0.5 near the middle.
        if (isMissiles)
        {
            Vector3[] path = new Vector3[]
            {
                ConvertCameraSequenceVector(c,new Vector3(-3.385039f, 3.560944f, 1.095543f)),
                ConvertCameraSequenceVector(c,new Vector3(-1.514189f, 1.080688f, 0.5114183f)),
                ConvertCameraSequenceVector(c,new Vector3(0.09148014f, 0.5050666f, -0.2587045f)),
                ConvertCameraSequenceVector(c,new Vector3(2.020806f, 1.409309f, -1.341085f))
            };
            Vector3[] path1 = new Vector3[]
            {
                ConvertCameraSequenceVector(c,new Vector3(-3.749676f, 3.756635f, -3.760234f)),
                ConvertCameraSequenceVector(c,new Vector3(-1.001104f, 0.7802762f, -1.075101f)),
                ConvertCameraSequenceVector(c,new Vector3(.83f, 0.5315412f, 0.6074219f)),
                ConvertCameraSequenceVector(c,new Vector3(5.804935f, 1.453568f, 2.722104f))
            };
            Vector3[] path2 = new Vector3[]
            {
                ConvertCameraSequenceVector(c,new Vector3(-4.550193f, 2.310678f, 0.05074358f)),
                ConvertCameraSequenceVector(c,new Vector3(-1.613621f, 0.5939569f, -0.01487744f)),
                ConvertCameraSequenceVector(c,new Vector3(0.210914f, 0.4601762f, 0.04620419f)),
                ConvertCameraSequenceVector(c,new Vector3(6.162397f, 1.884985f, -0.02066326f))
            };
            // Three bombers, spawned at their path starts with the ship's rotation and activated
            // before they are tweened.
            GameObject go = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path[0], c.go.transform.rotation, 4.5f);
            go.SetActive(true);
            GameObject go1 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path1[0], c.go.transform.rotation, 5.0f);
            go1.SetActive(true);
            GameObject go2 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path2[0], c.go.transform.rotation, 4.5f);
            go2.SetActive(true);
            Hashtable args = new Hashtable();
            args.Add("easeType", iTween.EaseType.easeInOutSine);
            args.Add("time", 4.5f);
            args.Add("path", path);
            args.Add("orientToPath", true);
            iTween.MoveTo(go, args);
            args = new Hashtable();
            args.Add("easeType", iTween.EaseType.easeInOutSine);
            args.Add("time", 5.0f);
            args.Add("path", path1);
            args.Add("orientToPath", true);
            iTween.MoveTo(go1, args);
            args = new Hashtable();
            args.Add("easeType", iTween.EaseType.easeInOutSine);
            args.Add("time", 4.6f);
            args.Add("path", path2);
            args.Add("orientToPath", true);
            iTween.MoveTo(go2, args);

            // Transform.Rotate with no Space argument turns about the ship's local y axis. It
            // turns +90 degrees when isTeam() is false and -90 degrees when it is true. The turn
            // comes after the bombers were spawned with the ship's old rotation, and nothing in
            // this method turns the ship back.
            if (!c.isTeam())
            {
                c.go.transform.Rotate(0f, 90.0f, 0f);
            }
            else
            {
                c.go.transform.Rotate(0f, -90.0f, 0f);
            }
            // One fire coroutine per bomber, each started on this MonoBehaviour. They run next to
            // the tweens, and this method returns without waiting for them. All three pass
            // "fx_Missile", "sfx_missile", 5.0, 1 and 0.1, and differ only in the next float (1.9,
            // 2.0, 1.8).
            StartCoroutine(GenerateFighterFireSpecial3(go, c, "fx_Missile", "sfx_missile", 5.0f, 1, 1.9f, 0.1f));
            StartCoroutine(GenerateFighterFireSpecial3(go1, c, "fx_Missile", "sfx_missile", 5.0f, 1, 2.0f, 0.1f));
            StartCoroutine(GenerateFighterFireSpecial3(go2, c, "fx_Missile", "sfx_missile", 5.0f, 1, 1.8f, 0.1f));
        }
        else
        {
            // The cannon paths start much farther out, at x between about -9.8 and -12.3, and end
            // near x 5.1 to 6.2. The fighters cross a longer stretch before passing the ship.
            Vector3[] path = new Vector3[]
            {
                ConvertCameraSequenceVector(c,new Vector3(-12.33035f, 2.945958f, 2.170111f)),
                ConvertCameraSequenceVector(c,new Vector3(-8.355417f, 1.956392f, 1.300573f)),
                ConvertCameraSequenceVector(c,new Vector3(-2.069971f, 0.364624f, 0.5794194f)),
                ConvertCameraSequenceVector(c,new Vector3(5.145324f, 1.093191f, -1.341085f))
            };
            Vector3[] path1 = new Vector3[]
            {
                ConvertCameraSequenceVector(c,new Vector3(-11.33685f, 1.499302f, 3.472313f)),
                ConvertCameraSequenceVector(c,new Vector3(-5.812241f, 0.7156287f, 1.882968f)),
                ConvertCameraSequenceVector(c,new Vector3(.83f, 0.2194422f, 0.3101931f)),
                ConvertCameraSequenceVector(c,new Vector3(5.804935f, 0.7242842f, -0.615953f))
            };
            Vector3[] path2 = new Vector3[]
            {
                ConvertCameraSequenceVector(c,new Vector3(-9.80016f, 2.72822f, 4.617005f)),
                ConvertCameraSequenceVector(c,new Vector3(-4.009226f, 0.971483f, 0.9560757f)),
                ConvertCameraSequenceVector(c,new Vector3(2.003159f, 0.2895858f, -0.1241722f)),
                ConvertCameraSequenceVector(c,new Vector3(5.137748f, 1.066742f, 0.3130038f))
            };
            Vector3[] path3 = new Vector3[]
            {
                ConvertCameraSequenceVector(c,new Vector3(-11.68617f, 3.536206f, -1.482708f)),
                ConvertCameraSequenceVector(c,new Vector3(-6.268167f, 1.419842f, -0.8267051f)),
                ConvertCameraSequenceVector(c,new Vector3(.210914f, 0.4200478f, 0.04620419f)),
                ConvertCameraSequenceVector(c,new Vector3(6.162397f, 1.579122f, 0.3671026f))
            };
            // Four bombers with the same GetFxObject floats and tween times as the launch waves
            // (4.5, 5.0, 4.5, 4.6), all with no delay.
            GameObject go = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path[0], c.go.transform.rotation, 4.5f);
            go.SetActive(true);
            GameObject go1 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path1[0], c.go.transform.rotation, 5.0f);
            go1.SetActive(true);
            GameObject go2 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path2[0], c.go.transform.rotation, 4.5f);
            go2.SetActive(true);
            GameObject go3 = CombatUIUtil.current.GetFxObject("MolochHeavyBomber", path3[0], c.go.transform.rotation, 4.6f);
            go3.SetActive(true);
            Hashtable args = new Hashtable();
            args.Add("easeType", iTween.EaseType.easeInOutSine);
            args.Add("time", 4.5f);
            args.Add("path", path);
            args.Add("orientToPath", true);
            iTween.MoveTo(go, args);
            args = new Hashtable();
            args.Add("easeType", iTween.EaseType.easeInOutSine);
            args.Add("time", 5.0f);
            args.Add("path", path1);
            args.Add("orientToPath", true);
            iTween.MoveTo(go1, args);
            args = new Hashtable();
            args.Add("easeType", iTween.EaseType.easeInOutSine);
            args.Add("time", 4.5f);
            args.Add("path", path2);
            args.Add("orientToPath", true);
            iTween.MoveTo(go2, args);
            args = new Hashtable();
            args.Add("easeType", iTween.EaseType.easeInOutSine);
            args.Add("time", 4.6f);
            args.Add("path", path3);
            args.Add("orientToPath", true);
            iTween.MoveTo(go3, args);
            // Each cannon fighter gets "fx_CannonProjectile3", "sfx_cannonfire1",
            // WEAPON_TRAVEL_DISTANCE, 8 and 0.1. Only the float before 0.1 changes (1.2, 1.2, 1.5,
            // 1.8). This branch leaves the ship's rotation alone.
            StartCoroutine(GenerateFighterFireSpecial3(go, c, "fx_CannonProjectile3", "sfx_cannonfire1", WEAPON_TRAVEL_DISTANCE, 8, 1.2f, 0.1f));
            StartCoroutine(GenerateFighterFireSpecial3(go1, c, "fx_CannonProjectile3", "sfx_cannonfire1", WEAPON_TRAVEL_DISTANCE, 8, 1.2f, 0.1f));
            StartCoroutine(GenerateFighterFireSpecial3(go2, c, "fx_CannonProjectile3", "sfx_cannonfire1", WEAPON_TRAVEL_DISTANCE, 8, 1.5f, 0.1f));
            StartCoroutine(GenerateFighterFireSpecial3(go3, c, "fx_CannonProjectile3", "sfx_cannonfire1", WEAPON_TRAVEL_DISTANCE, 8, 1.8f, 0.1f));
        }
    }
}
