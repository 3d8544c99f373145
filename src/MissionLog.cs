/*
 * Keeps an on-screen mission log in which the newest line shows plain and every earlier line is
 * struck through with TextMeshPro s tags.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

public class MissionLog : MonoBehaviour
    {
        [SerializeField] private TMP_Text missionsLog;
        private StringBuilder myStringBuilder = new StringBuilder();
        private List<string> previousTexts = new List<string>();
        
        public void AppendText(string newText)
        {
            // The full text is rebuilt from history on each call; appending A and then B gives
            // "<s>A</s>\nB\n".
            myStringBuilder.Clear();

            foreach (string text in previousTexts)
            {
                myStringBuilder.Append("<s>").Append(text).Append("</s>\n");
            }

            myStringBuilder.Append(newText).Append("\n");
            // The new text is added to the history after building, so it is struck through only
            // from the next call on.
            previousTexts.Add(newText);

            missionsLog.text = myStringBuilder.ToString();
        }
    }
