using UnityEngine;
using System;

using b;
using Client;

namespace App.Menus
{
	public class RaceStartState : State
	{
		public Action LoadCompleted;

		public RaceStartState() 
		{ 
		}

		/// <summary>
		/// Starts loading the race.
		/// </summary>
		public virtual void LoadRace()
		{
			// check if we are already in transition
			if (!State.GetState<LoadingState>().IsOpen())
			{
				// The LoadingState check keeps repeated calls from stacking loads.
				this.AddChild<LoadingState>();
				
				TextureLoader.UnloadUnusedAssets();
				
				// force garbage collection
				System.GC.Collect();
				
				// LoadCompleted must be assigned; it runs synchronously right after the cleanup.
				LoadCompleted();
			}
		}
	}
}
