/*
 * Declares an empty Unity property attribute with no fields or behavior.
 */
using UnityEngine;

namespace EmbeddedConfigs {

	public class ExpandableAttribute : PropertyAttribute
    {
        
	}

}
