/*
 * Declares the contract for a disposable store of ITupel values that can be filled from time/value
 * pairs, x/y pairs or parallel arrays, edited or deleted by index, and queried for its value
 * ranges and time span.
 */
using System;
using System.Collections.Generic;
namespace BelneFen
{
	//*************************
	/// <summary>
	/// Interface for data storage.
	/// </summary>
	//*************************

	public interface IDataStore : IDisposable
	{
		//==============
		// Events
		//==============
		event ModifyDataEventHandler myModifyDataEvent;

		//==============
		// Properties
		//=============
		List<ITupel> TupelList {get; set;}
		bool		Modified {get; set;}
		bool		DeletingEnabled {get; set;}
		int 		StorageSize {get;set;}
		/// <summary>
		/// The range and time bounds are get-only, so callers cannot set them directly.
		/// </summary>
		double 		MinimumX {get;}
		double 		MaximumX {get;}
		double		MinimumY {get;}
		double		MaximumY {get;}
		DateTime	TStart { get; }
		DateTime	TStop { get; }

		//=========
		// Methods
		//=========
		int AddData(ITupel tupel);
		int AddData(DateTime t, double y);
		int AddData(double x, double y);

		int AddData(double[] x, double[] y);

		int ChangeTupel(int i, ITupel tupel);
		int ChangeTupel(int i, DateTime t, double x, double y);

		int DeleteTupel(int i);

		void ClearData();
		void FindExtrema();
	}
}
