/*
 * Checks FullLookPlugin's pitch limits by writing the config where the BaseUnityPlugin stub reads
 * it, waking the plugin and running CameraAim.Update by reflection, then feeds PitchPatch's
 * transpiler and ValidLimits inputs they must reject.
 */
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using RepoFullLook;
using Xunit;

// One class, as Harmony patches are process-wide.
public class FullLookPluginTests
{
    /// <summary>
    /// Returns the pitch that one Update leaves, so -100 comes back as -90 under the default patch.
    /// </summary>
    private static float Frame(CameraAim aim,float pitch){ aim.aimVertical=pitch; aim.SendMessage("Update"); return aim.aimVertical; }

    // Writes the config (null: none), wakes the plugin as the start does, and clamps -100 and 100.
    private static (float,float) Limits(string config)
    {
        var path=Path.Combine("BepInEx","config",FullLookPlugin.Id+".cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        if(config==null) File.Delete(path); else File.WriteAllText(path,config);
        var aim=new CameraAim(); var plugin=new FullLookPlugin(); plugin.SendMessage("Awake");
        // OnDestroy runs even if a Frame throws, so no patch leaks into other tests.
        try{ return (Frame(aim,-100f),Frame(aim,100f)); }finally{ plugin.SendMessage("OnDestroy"); }
    }

    [Fact]
    public void DefaultsWidenTheClampUntilOnDestroy()
    {
        Assert.Equal((-90f,90f),Limits(null));
        // Once OnDestroy has run, the stock clamp stops -100 at -70.
        Assert.Equal(-70f,Frame(new CameraAim(),-100f));
    }

    [Fact]
    public void ConfigSetsOrDisablesTheLimits()
    {
        Assert.Equal((-75f,85f),Limits("[Camera]\nLookUpDegrees = 75\nLookDownDegrees = 85\n"));
        Assert.Equal((-70f,80f),Limits("[General]\nEnabled = false\n"));
    }

    [Fact]
    public void TranspilerLeavesAMissingOrRepeatedClampUnchanged()
    {
        var update=PatchProcessor.GetOriginalInstructions(AccessTools.Method(typeof(CameraAim),"Update"));
        foreach(var code in new[]{update.Where(c=>c.opcode!=OpCodes.Call).ToList(),update.Concat(update).ToList()}){
            // LastMatched starts true, so the check proves the transpiler clears it.
            var operands=code.Select(c=>c.operand).ToList(); PitchPatch.LastMatched=true;
            Assert.Equal(operands,PitchPatch.Transpiler(code).Select(c=>c.operand));
            Assert.False(PitchPatch.LastMatched);
        }
    }

    [Fact]
    public void ValidLimitsRefusesNonFiniteAndOutOfRange()
    {
        Assert.True(PitchPatch.ValidLimits(70f,80f) && PitchPatch.ValidLimits(90f,90f));
        // Up must lie in 70 to 90 and down in 80 to 90, both finite; each pair breaks one bound.
        foreach(var (up,down) in new[]{(float.NaN,90f),(90f,float.NaN),(float.PositiveInfinity,90f),(90f,float.NegativeInfinity),(69.9f,90f),(90.1f,90f),(90f,79.9f),(90f,90.1f)})
            Assert.False(PitchPatch.ValidLimits(up,down));
    }
}
