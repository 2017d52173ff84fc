/*
 * Parses a problem set text resource into a list of Problem records, then serves answer indices
 * and cell and choice sprites by problem index. PrepareTestData has to run before any getter; it
 * empties the list first, so a missing resource leaves zero trials. Each sprite request reads its
 * PNG from disk again and builds a new texture.
 */
using System.Collections.Generic;
using System.IO;
using RALNOFEN.IO;
using UnityEngine;

namespace Cognitive.MatrixReasoning
{
    // A problem set: the set file (Resources/MatrixReasoning/<set>.txt) has one problem a line,
    //   9 cell images row by row ('-' for the empty cell) | 8 answer choice images | index of the right choice,
    // naming the images that MRExtraction unpacks into Modules/MatrixReasoning (<name>.png).
    public class MatrixReasoningAssets : MonoBehaviour
    {
        private const string SetFolder = "MatrixReasoning/";
        private const string ImageDirectory = "Modules/MatrixReasoning";

        private class Problem
        {
            /// <summary>
            /// Names are stored row by row, so GetSprite reads row 2, column 1 as Cells[2 * 3 + 1],
            /// which is Cells[7].
            /// </summary>
            public string[] Cells;
            public string[] Choices;
            public int Answer;
        }

        private readonly List<Problem> problems = new List<Problem>();

        public void PrepareTestData(string setFileName)
        {
            problems.Clear();
            // Resources.Load takes a path without extension, so the given name loses its folder
            // and extension: "sets/A.txt" becomes "MatrixReasoning/A".
            TextAsset set = Resources.Load<TextAsset>(SetFolder + Path.GetFileNameWithoutExtension(setFileName));
            if (set == null)
            {
                Debug.LogError("Matrix reasoning set not found: " + setFileName);
                return;
            }
            char[] blanks = { ' ', '\t' };
            // Lines are split on '\n' alone; a '\r' left by Windows line ends falls in the answer
            // field, and Trim removes it before parsing.
            foreach (string line in set.text.Split('\n'))
            {
                string[] parts = line.Split('|');
                // Blank lines and lines without exactly two '|' are skipped without notice.
                if (parts.Length != 3)
                {
                    continue;
                }
                // Name counts are not checked; int.Parse throws on a non-numeric answer, which
                // ends the load with the earlier problems kept.
                problems.Add(new Problem
                {
                    Cells = parts[0].Split(blanks, System.StringSplitOptions.RemoveEmptyEntries),
                    Choices = parts[1].Split(blanks, System.StringSplitOptions.RemoveEmptyEntries),
                    Answer = int.Parse(parts[2].Trim())
                });
            }
        }

        public int GetTrialCount()
        {
            return problems.Count;
        }

        public int GetAnswerIndex(int problem)
        {
            return problems[problem].Answer;
        }

        public Sprite GetSprite(int problem, int column, int row)
        {
            return LoadSprite(problems[problem].Cells[row * 3 + column]);
        }

        public Sprite GetChoiceSprite(int problem, int choice)
        {
            return LoadSprite(problems[problem].Choices[choice]);
        }

        // The empty cell, and an image not unpacked, show blank.
        private static Sprite LoadSprite(string imageName)
        {
            if (imageName == "-")
            {
                return null;
            }
            string path = DataManagement.PathForDataFile(ImageDirectory, imageName + ".png", true);
            if (!File.Exists(path))
            {
                return null;
            }
            // The 2 x 2 size is a placeholder; LoadImage resizes the texture to the decoded PNG.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.BGRA32, false);
            texture.LoadImage(File.ReadAllBytes(path));
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
