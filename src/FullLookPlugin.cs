/*
 * Widens the game's vertical camera-look limits by rewriting the pitch clamp inside
 * CameraAim.Update. On startup, the plugin reads the enabled flag and the two limits from config,
 * checks them, and looks up the target method. It then hands the method to Harmony with a
 * transpiler. While patching, the transpiler finds the single clamp call and swaps in the
 * configured bounds. It also records whether it succeeded, and the plugin removes the patch if it
 * did not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace RepoFullLook
{
    [BepInPlugin(Id, "REPO FullLook", "1.0.0")]
    [BepInProcess("REPO.exe")]
    public sealed class FullLookPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also serves as the Harmony instance id, so UnpatchSelf removes only patches made under
        /// this id.
        /// </summary>
        public const string Id = "local.repo.fulllook";
        private Harmony harmony;

        private void Awake()
        {
            PitchPatch.Log = Logger;
            bool enabled = Config.Bind("General","Enabled",true,"Enable FullLook. Restart the game after any config change.").Value;
            float up = Config.Bind("Camera","LookUpDegrees",90f,new ConfigDescription("Upward limit. If the view twists at exactly 90, try 89.9. Restart required.",new AcceptableValueRange<float>(70f,90f))).Value;
            float down = Config.Bind("Camera","LookDownDegrees",90f,new ConfigDescription("Downward limit. If the view twists at exactly 90, try 89.9. Restart required.",new AcceptableValueRange<float>(80f,90f))).Value;
            if(!enabled){ Logger.LogInfo("FullLook is disabled in config."); return; }
            // Rejects NaN, infinity and out-of-range limits before anything is patched.
            if(!PitchPatch.ValidLimits(up,down)){ Logger.LogError("FullLook: invalid/non-finite limits; patch was not installed."); return; }
            // These must be set before Patch, because Harmony runs the transpiler during that call
            // and the transpiler reads them.
            PitchPatch.Up=up; PitchPatch.Down=down;
            try{
                var type=AccessTools.TypeByName("CameraAim");
                var method=type==null?null:AccessTools.DeclaredMethod(type,"Update",Type.EmptyTypes);
                // Accepts only an instance, void, parameterless Update declared in
                // Assembly-CSharp.
                if(method==null || method.IsStatic || method.ReturnType!=typeof(void) || type.Assembly.GetName().Name!="Assembly-CSharp"){
                    Logger.LogError("FullLook: compatible CameraAim.Update was not found; no patch installed."); return;}
                harmony=new Harmony(Id);
                harmony.Patch(method,transpiler:new HarmonyMethod(typeof(PitchPatch),nameof(PitchPatch.Transpiler)));
                // LastMatched is written by the transpiler during the Patch call above, so it
                // reports this patch's result; on failure the just-applied patch is removed.
                if(PitchPatch.LastMatched) Logger.LogInfo($"FullLook active: up={up} degrees, down={down} degrees. Local manual-look clamp patched; in-game validation still required.");
                else { harmony.UnpatchSelf(); Logger.LogError("FullLook inactive: expected camera clamp was not found uniquely."); }
            }catch(Exception e){ harmony?.UnpatchSelf(); Logger.LogError("FullLook could not install its patch: "+e); }
        }

        private void OnDestroy()=>harmony?.UnpatchSelf();
    }

    internal static class PitchPatch
    {
        /// <summary>
        /// These defaults are overwritten in Awake before patching.
        /// </summary>
        internal static float Up=90f, Down=90f;
        internal static bool LastMatched;
        internal static ManualLogSource Log;
        internal static bool ValidLimits(float up,float down)=>!float.IsNaN(up)&&!float.IsInfinity(up)&&up>=70f&&up<=90f&&
            !float.IsNaN(down)&&!float.IsInfinity(down)&&down>=80f&&down<=90f;
        /// <summary>
        /// Matches only the instance float field aimVertical of CameraAim from Assembly-CSharp.
        /// </summary>
        private static bool IsPitchField(object operand)=>operand is FieldInfo f && !f.IsStatic && f.Name=="aimVertical" && f.FieldType==typeof(float) &&
            f.DeclaringType?.FullName=="CameraAim" && f.DeclaringType.Assembly.GetName().Name=="Assembly-CSharp";
        /// <summary>
        /// Restricts matches to the float overload of Mathf.Clamp, so an int Clamp with the same
        /// name is not matched.
        /// </summary>
        private static bool IsClamp(object operand)=>operand is MethodInfo m && m.IsStatic && m.Name=="Clamp" && m.DeclaringType?.FullName=="UnityEngine.Mathf" && m.ReturnType==typeof(float) &&
            m.GetParameters().Select(p=>p.ParameterType).SequenceEqual(new[]{typeof(float),typeof(float),typeof(float)});

        internal static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var code=instructions.ToList(); var found=new List<int>();
            // The pattern is: load aimVertical, push -70, push 80, call Clamp, store back to
            // aimVertical; i indexes the -70 constant.
            for(int i=1;i+3<code.Count;i++) if(code[i-1].opcode==OpCodes.Ldfld && IsPitchField(code[i-1].operand) &&
                code[i].opcode==OpCodes.Ldc_R4 && code[i].operand is float a && a==-70f &&
                code[i+1].opcode==OpCodes.Ldc_R4 && code[i+1].operand is float b && b==80f &&
                code[i+2].opcode==OpCodes.Call && IsClamp(code[i+2].operand) &&
                code[i+3].opcode==OpCodes.Stfld && IsPitchField(code[i+3].operand)) found.Add(i);
            // Exactly one match is required; zero or several leave the method untouched.
            LastMatched=found.Count==1 && ValidLimits(Up,Down);
            if(!LastMatched){ Log?.LogError("FullLook: camera clamp pattern missing/ambiguous or invalid limits. Leaving this instruction stream unchanged (game update or another camera mod?)."); return code; }
            // With Up=90 and Down=89.9, the call becomes Clamp(aimVertical, -90, 89.9).
            int match=found[0]; code[match].operand=-Up; code[match+1].operand=Down; return code;
        }
    }
}
