/*
 * Action element that writes a fixed string into a TMP_Text; if either field is null the text
 * stays as is, but done still fires.
 */
using UnityEngine;
using TMPro;
using System;


namespace ZENTANOR{
    using System;

    public class PSetText : ProtoActionElement {

        public TMP_Text textField;
        public string text;

        override protected void StartAction(Action<ProtoElement> done = null){
            if(textField != null && text != null){
                textField.text = text;
            }

            ApplyDone(done);
        }
    }

}
