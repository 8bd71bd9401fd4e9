/*
 * Reads the game's dialogue, interactive script, archive and case definitions and writes each set
 * as a hand-built JSON file in the output folder. The full-release tables are private static
 * fields, read by reflection; when a field is missing or has another type, each pass falls back to
 * the public current-chapter table instead. Dump runs the passes in order, then speaks and logs
 * the counts, and a static flag stops a later call from repeating a finished dump. No serializer
 * is used. Flags place commas between entries, and every field helper ends its line with a comma,
 * except where a last flag marks the final field of an object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace MohismAccessibility
{
    /// <summary>
    /// Dumps all loaded case dialogue and script data to JSON files.
    /// Writes to Mods/script_dump/ in the game directory.
    /// </summary>
    public static class ScriptDumper
    {
        /// <summary>
        /// Relative path, so the folder is created under whatever the process's current working
        /// directory is when Dump runs.
        /// </summary>
        private static readonly string _outputDir =
            Path.Combine("Mods", "script_dump");

        /// <summary>
        /// Set only after all four passes finish without throwing, so a failed dump can be retried,
        /// while a finished one is never repeated for the life of the process.
        /// </summary>
        private static bool _dumped = false;

        /// <summary>
        /// Runs every pass inside one try block. An exception in any pass skips the remaining
        /// passes and the completion message, but files already written by earlier passes stay on
        /// disk.
        /// </summary>
        public static void Dump()
        {
            if (_dumped)
            {
                ScreenReader.Say("Script already dumped", false);
                return;
            }

            try
            {
                // CreateDirectory does nothing when the folder already exists, so a later run
                // after a failure simply overwrites the JSON files.
                Directory.CreateDirectory(_outputDir);

                // The three counted passes are independent: each builds its own text and writes
                // its own file.
                int dialogueCount = DumpDialogues();
                int scriptCount = DumpScripts();
                int archiveCount = DumpArchives();

                // Writes cases.json but returns no count, so the spoken summary covers only the
                // first three passes.
                DumpCaseStructure();

                _dumped = true;
                // A pass that fell back to a null or empty current table reports 0 here.
                string msg = $"Script dump complete: {dialogueCount} dialogues, {scriptCount} scripts, {archiveCount} archives";
                MelonLoader.MelonLogger.Msg(msg);
                ScreenReader.Say(msg, false);
            }
            catch (Exception ex)
            {
                // The log gets the full exception text, while the spoken message stays short and
                // points to the log.
                MelonLoader.MelonLogger.Error($"Script dump failed: {ex}");
                ScreenReader.Say("Script dump failed, check log", false);
            }
        }

        /// <summary>
        /// Looks up a non-public static field of GameDefineController by name. A missing field and
        /// a value that is not a T both give null, which callers take as the signal to use the
        /// public table.
        /// </summary>
        private static T GetPrivateStatic<T>(string fieldName) where T : class
        {
            var f = typeof(GYAlpha.GameDefineController).GetField(fieldName,
                BindingFlags.Static | BindingFlags.NonPublic);
            return f?.GetValue(null) as T;
        }

        // ============================================================
        //  Dialogues
        // ============================================================

        private static int DumpDialogues()
        {
            // Builds dialogues.json and returns how many dialogue entries it wrote. With the
            // full-release table it writes an optional "global" object, then one object for each
            // non-empty chapter of each case. Without that table it writes a single "current"
            // object.
            int count = 0;
            var sb = new StringBuilder();
            sb.AppendLine("{");

            // Shape: case key, then a list of chapters, then dialogue ID to definition.
            var fullRelease = GetPrivateStatic<Dictionary<int, List<Dictionary<int, GameDefine.DialogueDefine>>>>(
                "_dialogueDefineDictFullRelease");
            var globalDict = GetPrivateStatic<Dictionary<int, GameDefine.DialogueDefine>>(
                "_dialogueDefineDictGlobal");

            if (fullRelease != null)
            {
                // Shared by the global block and all chapter blocks, so a comma comes before every
                // top-level key except the very first, whichever block writes it.
                bool firstChapter = true;

                // Dump global dialogues first
                if (globalDict != null && globalDict.Count > 0)
                {
                    // The global table is written only on this branch; the fallback branch never
                    // reads it.
                    sb.AppendLine("  \"global\": {");
                    bool firstOut = true;
                    foreach (var kvp in globalDict)
                    {
                        if (!firstOut) sb.AppendLine(",");
                        firstOut = false;
                        sb.Append($"    \"{kvp.Key}\": ");
                        WriteDialogue(sb, kvp.Value, "    ");
                        count++;
                    }
                    sb.AppendLine();
                    sb.Append("  }");
                    firstChapter = false;
                }

                foreach (var caseEntry in fullRelease)
                {
                    int caseKey = caseEntry.Key;
                    var chapters = caseEntry.Value;
                    // ch is the list index, not a chapter ID, and skipped chapters still advance
                    // it, so keys can have gaps: chapters [empty, A] in case 3 give only
                    // case_3_chapter_1.
                    for (int ch = 0; ch < chapters.Count; ch++)
                    {
                        var dict = chapters[ch];
                        // Null or empty chapter dictionaries produce no key at all.
                        if (dict == null || dict.Count == 0) continue;

                        if (!firstChapter) sb.AppendLine(",");
                        firstChapter = false;
                        // A doubled brace inside the interpolated string writes one literal brace.
                        sb.AppendLine($"  \"case_{caseKey}_chapter_{ch}\": {{");

                        bool firstInChapter = true;
                        // Each entry ends without a newline; the comma and newline are added only
                        // before the next entry, and the loop's end adds the final newline.
                        foreach (var kvp in dict)
                        {
                            if (!firstInChapter) sb.AppendLine(",");
                            firstInChapter = false;
                            sb.Append($"    \"{kvp.Key}\": ");
                            WriteDialogue(sb, kvp.Value, "    ");
                            count++;
                        }

                        // The chapter object closes without a newline, so the next key's comma
                        // lands right after the brace.
                        sb.AppendLine();
                        sb.Append("  }");
                    }
                }

                MelonLoader.MelonLogger.Msg($"[ScriptDumper] Full release dialogue dump: {count} entries");
            }
            else
            {
                // Fallback: current chapter only
                var dict = GYAlpha.GameDefineController.dialogueDefineDict;
                // Returning here means no file is written, so any existing dialogues.json is left
                // untouched.
                if (dict == null || dict.Count == 0) return 0;

                sb.AppendLine("  \"current\": {");
                bool first = true;
                foreach (var kvp in dict)
                {
                    if (!first) sb.AppendLine(",");
                    first = false;
                    sb.Append($"    \"{kvp.Key}\": ");
                    WriteDialogue(sb, kvp.Value, "    ");
                    count++;
                }
                sb.AppendLine();
                sb.Append("  }");

                MelonLoader.MelonLogger.Msg("[ScriptDumper] Fallback: dumped current chapter only");
            }

            sb.AppendLine();
            sb.AppendLine("}");

            // Encoding.UTF8 makes WriteAllText put a byte-order mark ahead of the text.
            File.WriteAllText(Path.Combine(_outputDir, "dialogues.json"), sb.ToString(), Encoding.UTF8);
            return count;
        }

        /// <summary>
        /// Writes one dialogue as a multi-line object. The caller has already appended the key.
        /// This method writes the braces and ends with the closing brace but no newline or comma,
        /// leaving separators to the caller. Each helper it calls appends a trailing comma, except
        /// the final postSpeaker call, which passes last so the object's final field has none.
        /// </summary>
        private static void WriteDialogue(StringBuilder sb, GameDefine.DialogueDefine d, string indent)
        {
            sb.AppendLine("{");
            // Fields sit two spaces deeper than the caller's indent; with an indent of four spaces
            // they start at column six, and the closing brace goes back to four.
            string ind = indent + "  ";
            sb.AppendLine($"{ind}\"id\": {d.ID},");
            sb.AppendLine($"{ind}\"connectedID\": {d.connectedID},");
            // Esc returns the bare token null for a null string, so absent text becomes JSON null
            // rather than an empty string.
            sb.AppendLine($"{ind}\"name\": {Esc(d.name)},");
            sb.AppendLine($"{ind}\"content\": {Esc(d.content)},");
            sb.AppendLine($"{ind}\"content_override\": {Esc(d.content_override)},");
            // Enum values are written as their ToString names, quoted.
            sb.AppendLine($"{ind}\"type\": {Esc(d.type.ToString())},");
            // F uses the invariant culture, so 0.5f is always written as 0.5, even under a locale
            // whose decimal comma would break the JSON number.
            sb.AppendLine($"{ind}\"wait\": {F(d.wait)},");
            sb.AppendLine($"{ind}\"speed\": {F(d.speed)},");
            sb.AppendLine($"{ind}\"skip\": {B(d.skip)},");
            sb.AppendLine($"{ind}\"showMenu\": {B(d.showMenu)},");
            sb.AppendLine($"{ind}\"voiceShort\": {B(d.voiceShort)},");

            // seList
            WriteStringList(sb, ind, "seList", d.seList);

            // bgm
            WriteBgmList(sb, ind, "bgm", d.bgm);

            // bgmVolumeChange
            WriteVolumeChange(sb, ind, "bgmVolumeChange", d.bgmVolumeChange);

            // voiceList
            WriteStringList(sb, ind, "voiceList", d.voiceList);

            // preEffect / postEffect
            WriteEffect(sb, ind, "preEffect", d.preEffect);
            WriteEffect(sb, ind, "postEffect", d.postEffect);

            // preBig / postBig
            WriteBig(sb, ind, "preBig", d.preBig);
            WriteBig(sb, ind, "postBig", d.postBig);

            // small
            WriteSmall(sb, ind, "small", d.small);

            // preSpeaker / postSpeaker
            WriteSpeaker(sb, ind, "preSpeaker", d.preSpeaker);
            // last: true drops the trailing comma because this is the object's final field.
            WriteSpeaker(sb, ind, "postSpeaker", d.postSpeaker, last: true);

            sb.Append(indent + "}");
        }

        private static void WriteEffect(StringBuilder sb, string i, string key, GameDefine.DialogueEffect e)
        {
            // A null effect becomes null; otherwise only its type name and time are written.
            if (e == null) { sb.AppendLine($"{i}\"{key}\": null,"); return; }
            sb.AppendLine($"{i}\"{key}\": {{\"type\": {Esc(e.type.ToString())}, \"time\": {F(e.time)}}},");
        }

        private static void WriteBig(StringBuilder sb, string i, string key, GameDefine.DialogueBig b)
        {
            // A null image and an image with an empty name both count as absent and become null,
            // and their other fields are not written.
            if (b == null || string.IsNullOrEmpty(b.name)) { sb.AppendLine($"{i}\"{key}\": null,"); return; }
            sb.AppendLine($"{i}\"{key}\": {{\"name\": {Esc(b.name)}, \"fadeTime\": {F(b.fadeTime)}, \"background\": {B(b.background)}, \"wait\": {B(b.wait)}}},");
        }

        private static void WriteSmall(StringBuilder sb, string i, string key, GameDefine.DialogueSmall s)
        {
            // The same rule as WriteBig: a null object or an empty name becomes null.
            if (s == null || string.IsNullOrEmpty(s.name)) { sb.AppendLine($"{i}\"{key}\": null,"); return; }
            sb.AppendLine($"{i}\"{key}\": {{\"name\": {Esc(s.name)}, \"anchor\": {Esc(s.anchor.ToString())}, \"frame\": {B(s.frame)}}},");
        }

        private static void WriteSpeaker(StringBuilder sb, string i, string key, GameDefine.DialogueAnimationSpeaker s, bool last = false)
        {
            // Only this helper and WriteIntList take a last flag; the other helpers always end
            // their line with a comma.
            string comma = last ? "" : ",";
            // A speaker counts as empty only when it has no name and a move of 0. A speaker that
            // moves without a name is written in full.
            if (s == null || (string.IsNullOrEmpty(s.name) && s.move == 0))
            {
                sb.AppendLine($"{i}\"{key}\": null{comma}");
                return;
            }
            sb.AppendLine($"{i}\"{key}\": {{\"name\": {Esc(s.name)}, \"move\": {s.move}, \"moveTime\": {F(s.moveTime)}, \"fadeTime\": {F(s.fadeTime)}, \"times\": {s.times}, \"wait\": {B(s.wait)}}}{comma}");
        }

        private static void WriteStringList(StringBuilder sb, string i, string key, List<string> list)
        {
            // Null and empty lists both become [].
            if (list == null || list.Count == 0) { sb.AppendLine($"{i}\"{key}\": [],"); return; }
            sb.Append($"{i}\"{key}\": [");
            for (int j = 0; j < list.Count; j++)
            {
                if (j > 0) sb.Append(", ");
                sb.Append(Esc(list[j]));
            }
            sb.AppendLine("],");
        }

        private static void WriteBgmList(StringBuilder sb, string i, string key, List<GameDefine.BGM> list)
        {
            if (list == null || list.Count == 0) { sb.AppendLine($"{i}\"{key}\": [],"); return; }
            sb.Append($"{i}\"{key}\": [");
            for (int j = 0; j < list.Count; j++)
            {
                if (j > 0) sb.Append(", ");
                // Elements are read directly, so a null element throws and Dump's catch ends the
                // run.
                sb.Append($"{{\"name\": {Esc(list[j].name)}, \"loop\": {B(list[j].loop)}, \"time\": {F(list[j].time)}}}");
            }
            sb.AppendLine("],");
        }

        private static void WriteVolumeChange(StringBuilder sb, string i, string key, GameDefine.VolumeChange v)
        {
            // A null volume change becomes null; otherwise its value and time are written as
            // invariant-culture numbers.
            if (v == null) { sb.AppendLine($"{i}\"{key}\": null,"); return; }
            sb.AppendLine($"{i}\"{key}\": {{\"value\": {F(v.value)}, \"time\": {F(v.time)}}},");
        }

        // ============================================================
        //  Scripts
        // ============================================================

        private static int DumpScripts()
        {
            // Builds scripts.json from the full-release interactive script table. It uses the same
            // case and chapter keys, gap behaviour and comma handling as the dialogue pass, but
            // has no global block. Returns the number of script entries written.
            int count = 0;
            var sb = new StringBuilder();
            sb.AppendLine("{");

            var fullRelease = GetPrivateStatic<Dictionary<int, List<Dictionary<int, GameDefine.InteractiveScriptDefine>>>>(
                "_interactiveScriptOptionDefineDictFullRelease");

            if (fullRelease != null)
            {
                bool firstChapter = true;
                foreach (var caseEntry in fullRelease)
                {
                    int caseKey = caseEntry.Key;
                    var chapters = caseEntry.Value;
                    for (int ch = 0; ch < chapters.Count; ch++)
                    {
                        var dict = chapters[ch];
                        if (dict == null || dict.Count == 0) continue;

                        if (!firstChapter) sb.AppendLine(",");
                        firstChapter = false;
                        sb.AppendLine($"  \"case_{caseKey}_chapter_{ch}\": {{");

                        bool firstInChapter = true;
                        foreach (var kvp in dict)
                        {
                            if (!firstInChapter) sb.AppendLine(",");
                            firstInChapter = false;
                            sb.Append($"    \"{kvp.Key}\": ");
                            WriteScript(sb, kvp.Value, "    ");
                            count++;
                        }

                        sb.AppendLine();
                        sb.Append("  }");
                    }
                }

                MelonLoader.MelonLogger.Msg($"[ScriptDumper] Full release script dump: {count} entries");
            }
            else
            {
                // Used when reflection yields nothing; a null or empty table returns 0 without
                // writing the file.
                var dict = GYAlpha.GameDefineController.interactiveScriptOptionDefineDict;
                if (dict == null || dict.Count == 0) return 0;

                sb.AppendLine("  \"current\": {");
                bool first = true;
                foreach (var kvp in dict)
                {
                    if (!first) sb.AppendLine(",");
                    first = false;
                    sb.Append($"    \"{kvp.Key}\": ");
                    WriteScript(sb, kvp.Value, "    ");
                    count++;
                }
                sb.AppendLine();
                sb.Append("  }");

                MelonLoader.MelonLogger.Msg("[ScriptDumper] Fallback: dumped current chapter scripts only");
            }

            sb.AppendLine();
            sb.AppendLine("}");

            File.WriteAllText(Path.Combine(_outputDir, "scripts.json"), sb.ToString(), Encoding.UTF8);
            return count;
        }

        /// <summary>
        /// Writes one interactive script option with the same framing as WriteDialogue. The caller
        /// writes the key, this writes the braces, and the final field, progressCheckList, omits
        /// its trailing comma. The ID lists appear in two forms, as strings and as parsed ints,
        /// each written with its matching list helper.
        /// </summary>
        private static void WriteScript(StringBuilder sb, GameDefine.InteractiveScriptDefine s, string indent)
        {
            string ind = indent + "  ";

            sb.AppendLine("{");
            sb.AppendLine($"{ind}\"scriptID\": {s.scriptID},");
            sb.AppendLine($"{ind}\"optionID\": {s.optionID},");
            sb.AppendLine($"{ind}\"scriptType\": {Esc(s.scriptType.ToString())},");
            sb.AppendLine($"{ind}\"text\": {Esc(s.text)},");
            sb.AppendLine($"{ind}\"text_override\": {Esc(s.text_override)},");
            sb.AppendLine($"{ind}\"isDefaultInvoked\": {B(s.isDefaultInvoked)},");
            sb.AppendLine($"{ind}\"showInteracted\": {B(s.showInteracted)},");
            sb.AppendLine($"{ind}\"hideInteractivePoint\": {B(s.hideInteractivePoint)},");
            sb.AppendLine($"{ind}\"isAutoTriggerOnce\": {B(s.isAutoTriggerOnce)},");
            sb.AppendLine($"{ind}\"isEnd\": {B(s.isEnd)},");
            sb.AppendLine($"{ind}\"isEndAll\": {B(s.isEndAll)},");
            sb.AppendLine($"{ind}\"isEndChapter\": {B(s.isEndChapter)},");
            sb.AppendLine($"{ind}\"chainID\": {s.chainID},");
            sb.AppendLine($"{ind}\"HPCost\": {s.HPCost},");
            sb.AppendLine($"{ind}\"SP\": {s.SP},");

            // dialogueIDList
            WriteStringList(sb, ind, "dialogueIDList", s.dialogueIDList);

            // repeatDialogueIDList
            WriteStringList(sb, ind, "repeatDialogueIDList", s.repeatDialogueIDList);

            // parsedDialogueIDList
            WriteIntList(sb, ind, "parsedDialogueIDList", s.parsedDialogueIDList);

            // parsedRepeatDialogueIDList
            WriteIntList(sb, ind, "parsedRepeatDialogueIDList", s.parsedRepeatDialogueIDList);

            // archiveList
            WriteBoolChangeList(sb, ind, "archiveList", s.archiveList);

            // interactiveScriptOptionList
            WriteBoolChangeList(sb, ind, "interactiveScriptOptionList", s.interactiveScriptOptionList);

            // interactivePointList
            WriteBoolChangeList(sb, ind, "interactivePointList", s.interactivePointList);

            // sceneVisibilityChangeList
            WriteBoolChangeList(sb, ind, "sceneVisibilityChangeList", s.sceneVisibilityChangeList);

            // sceneMovabilityChangeList
            WriteBoolChangeList(sb, ind, "sceneMovabilityChangeList", s.sceneMovabilityChangeList);

            // sceneLeaveChangeList
            WriteBoolChangeList(sb, ind, "sceneLeaveChangeList", s.sceneLeaveChangeList);

            // clickReaction
            WriteClickReaction(sb, ind, s.clickReaction);

            // interactiveAction
            WriteInteractiveAction(sb, ind, s.interactiveAction);

            // progressCheckList
            WriteIntList(sb, ind, "progressCheckList", s.progressCheckList, last: true);

            // Closes with the outer indent and no newline; the caller's loop adds the separator.
            sb.Append(indent + "}");
        }

        /// <summary>
        /// Ints use StringBuilder's default formatting. last drops the trailing comma when this is
        /// the object's final field.
        /// </summary>
        private static void WriteIntList(StringBuilder sb, string i, string key, List<int> list, bool last = false)
        {
            string comma = last ? "" : ",";
            if (list == null || list.Count == 0) { sb.AppendLine($"{i}\"{key}\": []{comma}"); return; }
            sb.Append($"{i}\"{key}\": [");
            for (int j = 0; j < list.Count; j++)
            {
                if (j > 0) sb.Append(", ");
                sb.Append(list[j]);
            }
            sb.AppendLine($"]{comma}");
        }

        private static void WriteBoolChangeList(StringBuilder sb, string i, string key, List<GameDefine.BoolChange> list)
        {
            // Null or empty lists become []; otherwise each element becomes an object with its
            // numeric ID and a lowercase boolean value.
            if (list == null || list.Count == 0) { sb.AppendLine($"{i}\"{key}\": [],"); return; }
            sb.Append($"{i}\"{key}\": [");
            for (int j = 0; j < list.Count; j++)
            {
                if (j > 0) sb.Append(", ");
                sb.Append($"{{\"ID\": {list[j].ID}, \"value\": {B(list[j].value)}}}");
            }
            sb.AppendLine("],");
        }

        private static void WriteClickReaction(StringBuilder sb, string i, GameDefine.ClickReaction cr)
        {
            // A null reaction, or one with an empty ID, becomes null.
            if (cr == null || string.IsNullOrEmpty(cr.ID)) { sb.AppendLine($"{i}\"clickReaction\": null,"); return; }
            // ID is a string and is quoted, while correctID and wrongID are written as bare
            // numbers.
            sb.AppendLine($"{i}\"clickReaction\": {{\"ID\": {Esc(cr.ID)}, \"correctID\": {cr.correctID}, \"wrongID\": {cr.wrongID}, \"force\": {B(cr.force)}}},");
        }

        private static void WriteInteractiveAction(StringBuilder sb, string i, GameDefine.InteractiveAction ia)
        {
            // An ID of -1 marks no action and is written as null, the same as a missing object.
            if (ia == null || ia.ID == -1) { sb.AppendLine($"{i}\"interactiveAction\": null,"); return; }
            sb.AppendLine($"{i}\"interactiveAction\": {{\"ID\": {ia.ID}, \"type\": {Esc(ia.type.ToString())}}},");
        }

        // ============================================================
        //  Archives
        // ============================================================

        private static int DumpArchives()
        {
            // Builds archives.json: a global block first when one exists, then one key per
            // non-empty case, or a single current block when the full-release table is missing.
            // Archives are keyed by case only, with no chapter level, so a key looks like case_2.
            // Returns the number of entries written.
            int count = 0;
            var sb = new StringBuilder();
            sb.AppendLine("{");

            var fullRelease = GetPrivateStatic<Dictionary<int, Dictionary<int, GameDefine.ArchiveDefine>>>(
                "_archiveDefineDictFullRelease");
            var globalDict = GetPrivateStatic<Dictionary<int, GameDefine.ArchiveDefine>>(
                "_archiveDefineDictGlobal");

            if (fullRelease != null)
            {
                // Serves as the separator flag both for entries inside the global block and for
                // the case keys after it. The first global entry already clears it, so every case
                // key that follows gets a leading comma.
                bool firstOut = true;
                // Dump global archives first
                if (globalDict != null && globalDict.Count > 0)
                {
                    sb.AppendLine("  \"global\": {");
                    foreach (var kvp in globalDict)
                    {
                        if (!firstOut) sb.AppendLine(",");
                        firstOut = false;
                        WriteArchiveEntry(sb, kvp.Key, kvp.Value, "    ");
                        count++;
                    }
                    sb.AppendLine();
                    sb.Append("  }");
                    firstOut = false;
                }

                foreach (var caseEntry in fullRelease)
                {
                    var dict = caseEntry.Value;
                    if (dict == null || dict.Count == 0) continue;

                    if (!firstOut) sb.AppendLine(",");
                    firstOut = false;
                    sb.AppendLine($"  \"case_{caseEntry.Key}\": {{");

                    bool firstInner = true;
                    foreach (var kvp in dict)
                    {
                        if (!firstInner) sb.AppendLine(",");
                        firstInner = false;
                        WriteArchiveEntry(sb, kvp.Key, kvp.Value, "    ");
                        count++;
                    }

                    sb.AppendLine();
                    sb.Append("  }");
                }

                MelonLoader.MelonLogger.Msg($"[ScriptDumper] Full release archive dump: {count} entries");
            }
            else
            {
                var dict = GYAlpha.GameDefineController.archiveDefineDict;
                // As in the other passes, a null or empty current table returns 0 without writing
                // the file; this branch logs nothing.
                if (dict == null || dict.Count == 0) return 0;

                sb.AppendLine("  \"current\": {");
                bool first = true;
                foreach (var kvp in dict)
                {
                    if (!first) sb.AppendLine(",");
                    first = false;
                    WriteArchiveEntry(sb, kvp.Key, kvp.Value, "    ");
                    count++;
                }
                sb.AppendLine();
                sb.Append("  }");
            }

            sb.AppendLine();
            sb.AppendLine("}");

            File.WriteAllText(Path.Combine(_outputDir, "archives.json"), sb.ToString(), Encoding.UTF8);
            return count;
        }

        /// <summary>
        /// Unlike the dialogue and script writers, this writes its own key and puts the whole
        /// archive on one line after the indent i. It ends at the closing brace with no newline or
        /// comma.
        /// </summary>
        private static void WriteArchiveEntry(StringBuilder sb, int key, GameDefine.ArchiveDefine a, string i)
        {
            sb.Append($"{i}\"{key}\": {{");
            sb.Append($"\"id\": {a.ID}, ");
            sb.Append($"\"type\": {Esc(a.type.ToString())}, ");
            sb.Append($"\"name\": {Esc(a.name)}, ");
            sb.Append($"\"name_override\": {Esc(a.name_override)}, ");
            sb.Append($"\"icon\": {Esc(a.icon)}, ");
            sb.Append($"\"res\": {Esc(a.res)}, ");
            sb.Append($"\"miniSceneID\": {a.miniSceneID}, ");
            sb.Append($"\"text\": {Esc(a.text)}, ");
            sb.Append($"\"text_override\": {Esc(a.text_override)}");
            sb.Append("}");
        }

        // ============================================================
        //  Case structure
        // ============================================================

        private static void DumpCaseStructure()
        {
            // Writes cases.json from the public case table, giving each case's names and its
            // ordered chapters with start and end IDs and types. Nothing is written when the table
            // is null or empty.
            var caseDict = GYAlpha.GameDefineController.caseDefineDict;
            if (caseDict == null || caseDict.Count == 0) return;

            var sb = new StringBuilder();
            sb.AppendLine("{");
            bool first = true;
            foreach (var kvp in caseDict)
            {
                if (!first) sb.AppendLine(",");
                first = false;
                var c = kvp.Value;
                sb.AppendLine($"  \"{kvp.Key}\": {{");
                sb.AppendLine($"    \"id\": {c.ID},");
                sb.AppendLine($"    \"name\": {Esc(c.name)},");
                sb.AppendLine($"    \"name_English\": {Esc(c.name_English)},");
                sb.AppendLine($"    \"name_TraditionalChinese\": {Esc(c.name_TraditionalChinese)},");
                sb.AppendLine("    \"chapters\": [");
                for (int i = 0; i < c.chapterList.Count; i++)
                {
                    var ch = c.chapterList[i];
                    // A comma follows every chapter but the last: with three chapters, indices 0
                    // and 1 get one and index 2 does not.
                    string comma = i < c.chapterList.Count - 1 ? "," : "";
                    sb.AppendLine($"      {{\"name\": {Esc(ch.name)}, \"name_English\": {Esc(ch.name_English)}, " +
                        $"\"startID\": {ch.startID}, \"startType\": {Esc(ch.startType.ToString())}, " +
                        $"\"endID\": {ch.endID}, \"endType\": {Esc(ch.endType.ToString())}}}{comma}");
                }
                sb.AppendLine("    ]");
                sb.Append("  }");
            }
            sb.AppendLine();
            sb.AppendLine("}");
            File.WriteAllText(Path.Combine(_outputDir, "cases.json"), sb.ToString(), Encoding.UTF8);
        }

        // ============================================================
        //  Helpers
        // ============================================================

        private static string Esc(string s)
        {
            // Quotes a string for JSON by escaping backslashes first, then double quotes,
            // newlines, carriage returns and tabs. Backslashes must go first so the backslashes
            // added by later replacements are not doubled. For example, a"b becomes "a\"b" with
            // its surrounding quotes.
            if (s == null) return "null";
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"")
                          .Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "\"";
        }

        /// <summary>
        /// Lowercase true and false, as JSON requires; bool.ToString would give True and False.
        /// </summary>
        private static string B(bool v) => v ? "true" : "false";
        private static string F(float v) => v.ToString(CultureInfo.InvariantCulture);
    }
}
