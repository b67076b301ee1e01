/*
 * Stores a waypoint's neighbor links and draws each one as a black line in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

public class Waypoint : MonoBehaviour
{
	public List<Waypoint> neighbors;

	public float distance { get; set; }
	public Waypoint previous { get; set; }
	
	void OnDrawGizmos()
	{
		if(this.neighbors == null)
			return;

		Gizmos.color = new Color(0,0,0);
		foreach(Waypoint n in this.neighbors)
		{
			// Skips empty list slots so drawing never dereferences a missing neighbor.
			if(n != null)
				Gizmos.DrawLine(this.transform.position, n.transform.position);
		}
    }
}
