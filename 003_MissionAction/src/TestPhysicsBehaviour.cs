/*
 * Unity component whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class TestPhysicsBehaviour : MonoBehaviour
{
	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}
}
