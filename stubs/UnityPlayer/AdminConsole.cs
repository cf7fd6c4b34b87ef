// Stands in for the admin console panel of the game's UI (a prefab and scene objects not in the repository) and for
// the keyboard: an InputField carrying the game's AdminInputBox, its log Text, its autocompleter and a submit button,
// wired as AdminInputBox expects (end of edit -> OnSubmit(false), which acts only on the Enter key; the submit button
// -> OnSubmit(true)). A line typed on the player's standard input is typed into the field and submitted with the
// button, since there is no keyboard whose Enter key Input.GetKeyDown could report. The console is built with the
// first scene and kept across scene loads, so commands can be typed from the start.
using System;
using System.Collections.Generic;
using GameClient;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIns
{
    static class AdminConsole
    {
        static AdminInputBox box;
        static readonly Queue<string> pending = new Queue<string>();

        /// <summary>Builds the console once (a later restart of the game finds it alive).</summary>
        public static void Build()
        {
            if (box != null) return;
            GameObject root = PlayerScenes.Build("AdminConsole", go =>
            {
                go.AddComponent<Canvas>();

                var log = new GameObject("Log");
                log.transform.SetParent(go.transform, false);
                Text logText = log.AddComponent<Text>();

                // The autocompleter makes one entry (a Text and a Button) per command from its template.
                var completer = new GameObject("AutoCompleter");
                completer.transform.SetParent(go.transform, false);
                GameObject entry = UnityPlayerLoop.CreatePrefab("AdminBoxAutoCompleteEntry");
                entry.AddComponent<Text>();
                entry.AddComponent<Button>();
                AdminBoxAutoCompleter autocompleter = completer.AddComponent<AdminBoxAutoCompleter>();
                autocompleter.AdminBoxAutoCompleteEntry = entry;

                var input = new GameObject("AdminInputBox");
                input.transform.SetParent(go.transform, false);
                var inputText = new GameObject("Text");
                inputText.transform.SetParent(input.transform, false);
                InputField field = input.AddComponent<InputField>();
                field.textComponent = inputText.AddComponent<Text>();
                box = input.AddComponent<AdminInputBox>();
                box.Log = logText;
                box.autocompleter = autocompleter;
                AdminInputBox target = box;
                field.onEndEdit.AddListener(_ => target.OnSubmit(false));
                field.onValueChanged.AddListener(autocompleter.OnChange);

                var submit = new GameObject("Submit");
                submit.transform.SetParent(input.transform, false);
                submit.AddComponent<Button>().onClick.AddListener(() => target.OnSubmit(true));

                input.AddComponent<Keyboard>();
            });
            UnityEngine.Object.DontDestroyOnLoad(root);
        }

        /// <summary>A line typed on the player's standard input, for the console's next Update.</summary>
        public static void Type(string line)
        {
            pending.Enqueue(line);
            if (box == null && Time.frameCount > 0) Console.WriteLine("[player] the admin console isn't there (yet): \"" + line + "\" waits for it");
        }

        /// <summary>Types the waiting lines into the field and clicks the submit button, during the frame's Update as
        /// Unity's event system delivers input.</summary>
        sealed class Keyboard : MonoBehaviour
        {
            void Update()
            {
                while (pending.Count > 0)
                {
                    string line = pending.Dequeue();
                    try
                    {
                        var field = GetComponent<InputField>();
                        field.ActivateInputField();
                        field.text = line;
                        Transform submit = transform.Find("Submit");
                        ExecuteEvents.Execute<IPointerClickHandler>(submit.gameObject,
                            new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left },
                            (handler, data) => handler.OnPointerClick((PointerEventData)data));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[player] the admin console failed on \"" + line + "\": " + e);
                    }
                }
            }
        }
    }
}
