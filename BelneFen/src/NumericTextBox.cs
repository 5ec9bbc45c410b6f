namespace BelneFen {

  using System;
  using System.Windows.Forms;
  using System.Globalization;
 
  internal class NumericTextBox : TextBox {
    private double min;
    private double max;
    private bool integer_only;
    private double dvalue;
    private int ivalue;
    private NumberStyles mynumberstyle;
    private int last_cursor_position;
    private string last = "";
    
    public NumericTextBox() {
      min = double.MinValue;
      max = double.MaxValue;
      integer_only = false;
      mynumberstyle = NumberStyles.Float;
      dvalue = 0;
      ivalue = 0;
    }
    
    /// <summary>
    /// When integeronly is true, parsing uses the Integer style, so decimal input is rejected.
    /// </summary>
    public NumericTextBox(double minimum, double maximum, bool integeronly) {
      min = minimum;
      max = maximum;
      dvalue = 0;
      ivalue = 0;
      integer_only = integeronly;
      if(integeronly == true)
        mynumberstyle = System.Globalization.NumberStyles.Integer;
      else
        mynumberstyle = System.Globalization.NumberStyles.Float;
    }

    #region Event handler

    /// <summary>
    /// Puts back the last accepted text. The saved caret position minus one puts the caret roughly
    /// where it was before the rejected keystroke.
    /// </summary>
    private void Restore() {
     int position = last_cursor_position;
      Text = last;
      if(position <= 0)
        SelectionStart = 0;
      else {
        SelectionStart = position - 1;
      }
    }
    
    /// <summary>
    /// Runs after every edit. A rejected edit restores the last accepted text and moves the caret
    /// back by one.
    /// </summary>
    protected override void OnTextChanged(System.EventArgs e) {
      string decimals;
      string neg_sign;
      double value;
      last_cursor_position = SelectionStart;
      

      // retrieve system settings of number format
      NumberFormatInfo nfi = NumberFormatInfo.CurrentInfo;
      decimals = nfi.NumberDecimalSeparator;
      neg_sign = nfi.NegativeSign;

      // the first input must be a number or one of 
      // the special characters neg_sign or '.'
      if(TextLength == 1) {
        if(Text == decimals) {
          if(!integer_only)
            return;
          else {
            Restore();
            return;
          }
        }
        else {
          if(Text == neg_sign) {
            // A lone minus sign is kept only when negative values are allowed. It is not stored as
            // the last accepted text.
            if (min >= 0)
              Restore();
            return;
          }
        }
      }

      // try to convert the current text into a double value
      if (!Double.TryParse(Text, mynumberstyle, null, out value)) {
        if (Text.Length != 0) {
          Restore();
          return;
        }
        last = "";
      } else {
        dvalue = Double.Parse(Text);

        // A value that more digits can still bring into range, such as 2 on the way to 25 with a
        // minimum of 10, is kept; more digits only move it away from zero.
        if ((dvalue <min && dvalue <0) || (dvalue >max && dvalue >0)) {
          // value is out of range
          Restore();
          return;
        }
        last = Text;
        // This cast truncates toward zero, so 3.7 becomes 3 and -3.7 becomes -3.
        ivalue = (int) dvalue;
      }
    }
    #endregion


    #region Access methods

    public double Min {
      get { return min; }
      set { min = value; }
    }
    public double Max {
      get { return max; }
      set { max = value; }
    }
    public double Dvalue {
      get { return dvalue; }
    }
    public int Ivalue {
      get { return ivalue; }
    }
    /// <summary>
    /// This setter does not change the parsing style chosen in the constructor.
    /// </summary>
    public bool IsInteger {
      get { return integer_only; }
      set { integer_only = value; }
    }
    #endregion
  }
}
