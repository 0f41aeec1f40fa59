/*
 * Holds the node, its images and a lock flag for a stage marker.
 */
using UnityEngine;
using UnityEngine.UI;

public class StageNodeMarker : CombinedExploreMarker
{
	public StageNode 	stageNode;
	public GameObject	fallbackImage;
	public RawImage		nodeImage;

	public bool			locked;
}
