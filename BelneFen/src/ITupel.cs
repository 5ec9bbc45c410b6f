using System;
namespace BelneFen
{
	//*************************
	/// <summary>
	/// Interface for tupels of datastorage
	/// </summary>
	//*************************

	public interface ITupel : IDisposable
	{
		//===============
		// Properties
		//===============

        double		XValue	{ get; set; }
		double		YValue	{ get; set; }
		/// <summary>
		/// Time is used by Yt plots and XValue by YX plots; a tuple carries both.
		/// </summary>
		DateTime	Time	{ get; set; }
	}
}
