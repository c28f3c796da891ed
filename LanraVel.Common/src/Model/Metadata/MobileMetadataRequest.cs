using System;
using System.Collections.Generic;

namespace LanraVel.Common.Model.Metadata
{
	public class MobileMetadataRequest
	{
		/// <summary>
		/// MinValue dates ask for everything, as on a first sync with no local packages.
		/// </summary>
		public MobileMetadataRequest()
		{
			LastSyncDate = DateTimeOffset.MinValue;
			LastUserChange = DateTimeOffset.MinValue;
			LocalPackages = new List<Guid>();
		}

		public MobileMetadataRequest(DateTimeOffset lastSyncDate, DateTimeOffset lastUserChange, List<Guid> localPackages)
		{
			LastSyncDate = lastSyncDate;
			LastUserChange = lastUserChange;
			// A null package list becomes an empty list, so LocalPackages is never null from this
			// constructor.
			LocalPackages = localPackages ?? new List<Guid>();
		}

		/// <summary>
		/// Last synchro of the device (represent the formData's changes)
		/// </summary>
		public DateTimeOffset LastSyncDate { get; set; }
		
		/// <summary>
		/// Device's last change (register, account activation...)
		/// </summary>
		public DateTimeOffset LastUserChange { get; set; }

		/// <summary>
		/// Local package Ids (the 'already downloaded' packages)
		/// Allow to 
		/// - download relationship metadata when a new or a not downloaded package is assigned
		/// - download form data of the new unsynchronized packages received
		/// </summary>
		public List<Guid> LocalPackages { get; set; }
	}
}
