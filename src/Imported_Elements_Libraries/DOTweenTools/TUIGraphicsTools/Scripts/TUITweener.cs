using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using EmbeddedConfigs;

public class DGTweener : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
