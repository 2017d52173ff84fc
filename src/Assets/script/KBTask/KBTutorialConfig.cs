/*
 * Carries the scene elements that the tutorial view shows and hides.
 */
using UnityEngine;

namespace KnowledgeBuilder
{
    public class KBTutorialConfig
    {
        public KBTutorialViewElements viewElements;
    }

}
