/*
 * Builds the response output from the responder's KBChoices affordance, pairing the tapped choice
 * index with the responder's own output; the affordance must be a KBChoices.
 */
using KnowledgeBuilder;
using UnityEngine;

namespace KnowledgeBuilder
{
	public class KBResponse : KBGeneralTask.Response.GeneralResponse
	{
		protected override KBGeneralTask.Response.IResponseOutput ConstructResponseOutput(KBGeneralTask.Response.IResponderOutput responderOutput)
		{
			KBChoices choices = Responder.Affordance as KBChoices;
            return new KBResponseOutput
            {
				responderOutput = responderOutput,
				selectedChoice = choices.SelectedValue(),
            };
		}
	}
}
