/*
 * Feeds the car AI's shared obstacle list from a trigger and slowly prunes it. Objects tagged
 * "obstacle" or "flag" that enter the trigger are added once each. A coroutine, started only when
 * a car AI is found, checks one entry per second in turn and removes it when its position lies
 * outside obstacleSensor's bounds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class IRDSObstacleSensor : MonoBehaviour {

		public Collider obstacleSensor;

		private int currentCheck;
		private IRDSCarControllerAI carAI;
		private	List<IRDSObstacle>	myObstacles;
		WaitForSeconds waitForSecs = new WaitForSeconds (1);

		void Start(){
				carAI = transform.root.GetComponent<IRDSCarControllerAI>();
		if (carAI != null) {
				myObstacles = carAI.obstacleVars;
				waitForSecs = new WaitForSeconds (1);
				StartCoroutine (CheckForOpponents ());
		}
	
	}


		void OnTriggerEnter(Collider other){
				if (other.CompareTag ("obstacle") || other.CompareTag ("flag")) {

				IRDSObstacle obst = other.transform.GetComponent<IRDSObstacle> ();
						if (obst == null) {//if null is a child, get obstacle in the parent
								obst = other.transform.root.GetComponent<IRDSObstacle> ();
						}
						if (obst != null && !carAI.obstacleVars.Contains(obst))
								carAI.obstacleVars.Add(obst);
				}

		}

		private IEnumerator CheckForOpponents(){
				for (;;) {
			yield return waitForSecs;

			if (myObstacles.Count > 0) {
					if (currentCheck >= myObstacles.Count || currentCheck < 0) {
							currentCheck = 0;
					}
					if (!obstacleSensor.bounds.Contains (myObstacles [currentCheck].MyTransform.position)) {
							myObstacles.RemoveAt (currentCheck);
							// Stepping back cancels the increment below, so the element shifted
							// into the removed slot is checked next.
							currentCheck--;
					} 
			
					currentCheck++;	
			}
				}
	
		}


		
}
