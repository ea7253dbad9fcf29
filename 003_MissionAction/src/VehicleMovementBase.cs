using UnityEngine;
using System;
using Photon;
using PathologicalGames;
using System.Collections;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;

public abstract class VehicleMovementBase : Vehicle
{
	protected float vehicleStartedAt;
	private Vehicle follower;
	protected Vehicle leader;

	protected bool fortifyReached;
	protected int parkingStep;
	protected List<Vector3> parkingWay;

	[Beebyte.Obfuscator.SkipRename]
	public bool obstacleAhead;

	private int routeAnchor = -1;
	protected float speedRatio = 1.0f;

	protected abstract float GetSpeedMax();
	protected abstract void MaxAdditionalSpeed(bool forward);
	protected abstract void AdjustAdditionalSpeed(float timeToPosition);

	protected override void PostStart() {
		FindLeader();
		vehicleStartedAt = Time.time;
	}

	protected override void PostDead() {
		Destroy(gameObject, 20.0f);
		if (follower != null && followingVehicleId != 0) {
			follower.SendMessage("LeaderDead", followingVehicleId, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void VehicleFollowing(Vehicle flw) {
		follower = flw;
	}

	public void LeaderDead(int newLeader) {
		if (newLeader != 0) {
			SetConvoyFollow(newLeader);
			FindLeader();
		}
	}

	protected void FindLeader() {
		if (followingVehicleId != 0) {
			leader = Battlefield.GetVehicle(followingVehicleId);
			if (leader != null) {
				leader.SendMessage("VehicleFollowing", this, SendMessageOptions.DontRequireReceiver);
			}
		}
		else {
			leader = null;
		}
	}

	protected override Hashtable ProvideAdditionalNetworkData() {
		if (fortifyPosition != Vector3.zero) {
			Hashtable data = new Hashtable ();
			data.Add (1, fortifyReached);
			if (!fortifyReached && parkingWay != null) {
				data.Add (2, parkingStep);
				data.Add (3, parkingWay[0]);
			}
			return data;
		}
		return null;
	}

	public override void ReceiveAdditionalNetworkData(Hashtable ad) {
		fortifyReached = (bool)ad[1];
		if (!fortifyReached && ad.ContainsKey(2)) {
			parkingStep = (int)ad[2];
			Vector3 parkingDest = (Vector3)ad[3];
			parkingWay = VehicleParking.FindPathToParking(fortifyPosition, parkingDest);
			if (parkingWay == null) parkingWay = VehicleParking.BuildPathToParking(fortifyPosition, this.transform.position);
		}
	}

	// Mover positions
	protected override Hashtable ProvidePositionReport() {
		Hashtable data = new Hashtable ();
		data.Add (1, pathStep);
		data.Add (3, VectorExtensions.Distance2DXZ(transform.position, WaypointNext()) / GetSpeedMax());
		return data;
	}

	//  Slave positions
	protected override void RemotePositionOrders(Hashtable data) {
		int otherPathStep = (int)data [1];

		float arrivalTime = (float)data [3];

		if (pathStep != otherPathStep) {
			if (debugLogThisVehicle) Debug.Log(
				"RemotePositionOrders: vehicle AHEAD " + base.name + " [" + id + "] [local - network] PathStep " + pathStep + " != " + otherPathStep
			);

			//BUG #1475: Техника сближается, когда одной машине переходит на анкор-шаг.
			if(routeAnchor != -1 && pathStep > routeAnchor + 4 && otherPathStep <= routeAnchor + 2){
				MaxAdditionalSpeed(true);
			}else{
				MaxAdditionalSpeed(otherPathStep > pathStep);
			}
		}
		else {
			if (debugLogThisVehicle) Debug.Log(
				"RemotePositionOrders: vehicle BEHIND " + base.name + " [" + id + "] [local - network] PathStep " + pathStep + " == " + otherPathStep
			);

			AdjustAdditionalSpeed(arrivalTime);
		}
	}

	protected Vector3 WaypointNext() {
		return currentPath == null ? Vector3.zero : currentPath [pathStep];
	}

	protected void WaypointReached() {
		if(PathMap.IsPathAnchor(WaypointNext())){
			routeAnchor = pathStep;
		}

		int nextPathStep = pathStep + 1;
		if(currentPath.Count > nextPathStep){
			pathStep++;
			return;
		}

		// The path is finished. If we have an anchor -- repeat the path from it. If not, reset to start and fortify.
		if(routeAnchor == -1){
			pathStep = 0;
			Fortify(false);
		}
		else{
			pathStep = routeAnchor;
		}
	}

	protected void SetSpeedRatio(float ratio) {
		if (speedRatio != ratio) {
			speedRatio = Mathf.Clamp(ratio, 0f, 1f);
		}
	}

	protected Vector3 NextFortifyPosition() {
		if(parkingWay == null){
			if(VehicleParking.IsParkingPositionExist(fortifyPosition)){
				parkingWay = VehicleParking.BuildPathToParking(fortifyPosition, this.transform.position);
			} else {
				parkingWay = new List<Vector3>(new [] { fortifyPosition });
			}
		}
		if(parkingWay.Count <= parkingStep){
			Debug.LogError("ParkingWay has only " + parkingWay.Count + " steps while requested step is " + parkingStep);
			parkingStep = Mathf.Max(0, parkingWay.Count - 1);
		}
		return parkingWay[parkingStep];
	}

	protected bool ParkingReached() {
		if (fortifyReached) {
			return true;
		}
		if (fortifyPosition != Vector3.zero) {
			if (parkingStep + 1 >= parkingWay.Count) {
				fortifyReached = true;
				Battlefield.LocalVehicleFortified(id);
				return true;
			}
			else {
				parkingStep++;
				return false;
			}
		}
		else {
			if(!fortifyReached){
				Debug.LogError("ParkingReached by " + base.name + " where fortifyPosition = Vector3.zero!");
			}
			
			Battlefield.LocalVehicleFortified(id);
			fortifyReached = true;
			return true;
		}
	}

	protected bool IsReadyToMove(){
		return !this.obstacleAhead;
	}


	[Beebyte.Obfuscator.SkipRename]
	public void ObstacleClose() {
		this.obstacleAhead = true;
	}

	[Beebyte.Obfuscator.SkipRename]
	public void NoObstacleClose() {
		this.obstacleAhead = false;
	}

	public override float GetProgressOnPath(Vector3 startPosition, Vector3 finishPosition){
		if(currentPath != null) {
			var currentTotalWaypoints = currentPath.Count;
			var currentWaypoint = pathStep;
			if(IsFortified()) {
				currentWaypoint = currentTotalWaypoints;
			}
			float currentDistance = 0f;
			float totalDistance = 0f;
			AddDistanceToProgress( startPosition, currentPath[0], 0, currentWaypoint, ref currentDistance, ref totalDistance );
			for(int i = 1, n = currentTotalWaypoints; i < n; i++){
				AddDistanceToProgress( currentPath[i-1], currentPath[i], i, currentWaypoint, ref currentDistance, ref totalDistance);
			}
			AddDistanceToProgress( currentPath[currentTotalWaypoints-1], finishPosition, currentTotalWaypoints, currentWaypoint, ref currentDistance, ref totalDistance );

			return currentDistance / totalDistance;
		}
		return -1f;
	}

	private void AddDistanceToProgress( Vector3 pointA, Vector3 pointB, int step, int currentStep, ref float currentValue, ref float maxValue ) {
		var distance = VectorExtensions.Distance2DXZ( pointA, pointB);
		maxValue = maxValue + distance;

		if( step < currentStep ) {
			currentValue = currentValue + distance;
		} else if( step == currentStep ) {
			currentValue = currentValue + distance * 0.5f;
		}
	}



	#region DEBUG

#if UNITY_STANDALONE || UNITY_EDITOR
	private void OnDrawGizmosSelected()
	{
		if(this.state == VSTATE_FORTIFY && fortifyReached == false && parkingWay != null)
		{
			Gizmos.color = Color.magenta;
			foreach(Vector3 point in parkingWay){
				Gizmos.DrawWireSphere(point, 1.5f);
			}

			Gizmos.DrawLine(this.transform.position, this.NextFortifyPosition());
		}
		if(this.state == VSTATE_MOVE && currentPath != null) {
			Gizmos.color = UnityEngine.Color.blue;
			Gizmos.DrawWireSphere(this.WaypointNext(), 1.5f);
			Gizmos.DrawLine(this.transform.position, this.WaypointNext());
		}
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(GetCenterPosition(), 0.5f);
	}
#endif
	#endregion

}
