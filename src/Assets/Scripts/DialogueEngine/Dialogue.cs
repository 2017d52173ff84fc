/*
 * Serializable data for one dialogue: a speaker name and its sentences.
 */
using UnityEngine;

[System.Serializable]
public class Dialogue
{
    public string name;

    [TextArea(4,10)]
    public string[] dialogueContents;
}
