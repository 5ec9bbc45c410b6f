/*
 * Declares an axis: its fixed EScaleType, value range, number and time formats, text font and
 * style, and methods to update, measure and draw it.
 */
namespace BelneFen
{
	//****************************
	/// <summary>
	/// Skalen-Interface
	/// </summary>
	//****************************
	public interface IScale 
	{
		//================
		// Events
		//================
        event ModifyScaleEventHandler ModifyScaleEvent;

		//================
		// Properties
		//================

		IScaleStyle Style { get; set; }
		/// <summary>
		/// Scaletype, Scalefactor, Name and Origin are get-only; callers change Min, Max and the
		/// tick limits instead.
		/// </summary>
		EScaleType Scaletype { get; }
		double Scalefactor { get; }
		bool Log { get; set; }
		bool Fit { get; set; }
		bool Modified { get; set; }
		string Name { get; }
		System.Drawing.Font Scalefont { get; set; }
		ENumberFormat NumberFormat { get; set; }
		ETimeFormat TimeFormat { get; set; }
		double Min { get; set; }
		double Max { get; set; }
		long Minticks { get; set; }
		long Maxticks { get; set; }
		double Origin { get; }
		int AutoSpanSections { get; set; }

		//================
		// Methods
		//================

		void Update();
		/// <summary>
		/// These return float text extents, the same type as IPlotManager's total text sizes.
		/// </summary>
		float GetMaxTextHeight();
		float GetMaxTextWidth();
		void DrawScale();
	}
}
