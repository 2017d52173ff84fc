/*
 * Declares serializable row types for question records (level, topic, four options, correct
 * letter, fact and picture number) and a TextAsset field for the source data; Start calls ReadCSV.
 */
using UnityEngine;

public class CSVReader : MonoBehaviour
{
   public TextAsset textAssetData;

    [System.Serializable]
    public class Player
    {
        public int hash;
        public int perlevel;
        public int level;
        public int KTQno;
        public string topic;
        public string question;
        public string a;
        public string b;
        public string c;
        public string d;
        public string correct;
        public string fact;
        public int picno;
    }

    [System.Serializable]
    public class PlayerList
    {
        public Player[] player;
    }

    public PlayerList myPlayerList = new PlayerList();

    void Start()
    {
        ReadCSV();
    }

    void ReadCSV()
    {
        
    }
}
