/*
 * Harmony postfix on SceneController.OnInteractivePointEnter that passes the entered point to
 * SceneHandler.OnPointEnter, which speaks its name and hint.
 */
using HarmonyLib;
using GYAlpha.Scene;

namespace MohismAccessibility
{
    [HarmonyPatch(typeof(SceneController), "OnInteractivePointEnter")]
    public static class InteractivePointEnterPatch
    {
        public static void Postfix(InteractivePointInSceneEntity p_interactivePointInSceneEntity)
        {
            SceneHandler.OnPointEnter(p_interactivePointInSceneEntity);
        }
    }
}
