using System;
using System.Windows.Forms;

namespace BelneFen
{
	//*******************************
	/// <summary>
	/// Interface to host PlotPad 
	/// </summary>
	//*******************************

    internal interface IPlotPad : IDisposable
	{
		//===============
		// Properties
		//===============
		IPlotManager Manager		{ get; }
	}
}
