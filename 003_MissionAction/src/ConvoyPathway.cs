/*
 * Holds a public array of waypoints. Its Start and Update are empty.
 */
using UnityEngine;

public class ConvoyPathway : MonoBehaviour
{
	public Vector3[] waypoints;

	private void Start()
	{
	}

	private void Update()
	{
	}
}
