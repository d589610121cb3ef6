using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames.BasicApi.Events {

    /// <summary>
    /// The interface for creating and interacting with Event tracking
    /// services. 
    /// </summary>
	public interface IEventsClient
	{
        /// <summary>
        /// Retrieve a list of all events defined in the events system.
        /// </summary>
        void FetchAllEvents(DataSource source, Action<ResponseStatus, List<IEvent>> callback);

        /// <summary>
        /// Retrieve the latest event with the specified Id.
        /// </summary>
        void FetchEvent(DataSource source, string eventId, Action<ResponseStatus, IEvent> callback);

        /// <summary>
        /// Increments the specified event by the specified number of steps.
        /// </summary>
        void IncrementEvent(string eventId, uint stepsToIncrement);
	}
}
