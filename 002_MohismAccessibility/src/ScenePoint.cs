/*
 * Wraps either an interactive point or an investigation point and resolves a spoken name and hint
 * for it. For interactive points, outside the CN language folder a JSON name cache in SceneHandler
 * is checked first, then the game's define dictionary, and a name found there is added to the
 * cache. Investigation points use only that cache and fall back to their numeric ID. GetHint
 * returns the hint text with its HTML markup removed, or null.
 */
using GYAlpha;
using GYAlpha.Scene;
using GYAlpha.ProfoundWorld;
using HarmonyLib;
using MelonLoader;
using UnityEngine;

namespace MohismAccessibility
{
    public class ScenePoint
    {
        public InteractivePointInSceneEntity InteractivePoint;
        public InvestigationPointEntity InvestigationPoint;

        /// <summary>
        /// True whenever InteractivePoint is set, even if InvestigationPoint is also set. GetName
        /// gives the interactive point the same priority.
        /// </summary>
        public bool IsInteractive => InteractivePoint != null;

        public string GetName()
        {
            if (InteractivePoint != null)
            {
                // Under CN the cache is skipped and the define name is used directly.
                if (Loc.GetLanguageFolder() != "CN")
                {
                    string cached = SceneHandler.GetPointNameFromJson(InteractivePoint.defineID);
                    if (cached != null)
                        return cached;
                }

                if (GameDefineController.interactivePointDefineDict != null &&
                    GameDefineController.interactivePointDefineDict.TryGetValue(InteractivePoint.defineID, out var define) &&
                    !string.IsNullOrEmpty(define.name))
                {
                    if (Loc.GetLanguageFolder() != "CN")
                    {
                        SceneHandler.AddPointToJson(InteractivePoint.defineID, define.name);
                    }
                    return define.name;
                }
                // Falls back to the raw ID; for example, defineID 42 is spoken as "42".
                return InteractivePoint.defineID.ToString();
            }
            else if (InvestigationPoint != null)
            {
                int id = InvestigationPoint.optionID;
                string cached = SceneHandler.GetPointNameFromJson(id);
                if (cached != null)
                    return cached;
                // The ID is added to the cache with an empty name and the ID string is returned.
                SceneHandler.AddPointToJson(id, "");
                return id.ToString();
            }
            // Reached only when neither point is set.
            return Loc.Get("unknown_point");
        }

        public string GetHint()
        {
            if (InteractivePoint != null && InteractivePoint.textHint != null &&
                !string.IsNullOrEmpty(InteractivePoint.textHint.text))
                return Tools.StripHTMLMarkup(InteractivePoint.textHint.text);
            return null;
        }
    }
}
