/*
 * Groups the Inspector-assigned UI references for a calibration panel: a back button, two
 * dropdowns, date and largest-error labels, a table content area and a row prefab.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Math = System.Math;

namespace Pod
{
    public class ViewPodCalibrationObjects : MonoBehaviour
    {
        [Header("Panel UI")]
        public Button backButton;

        public Dropdown typeDropdown;
        public Dropdown frequencyDropdown;

        public Text calibrationDateText;
        public Text largestErrorText;

        public RectTransform tableContent;

        [Header("Prefabs")]
        public GameObject freqRowPrefab;
    }
}
