/*
 * Generates and checks a 16-character code over a fixed 36-symbol alphabet. SetInfo picks three
 * random symbols for positions 1, 4 and 11 and derives the other thirteen from them, using Add,
 * Sub and Multiply to shift or scale alphabet positions by three constants. GetInfo recomputes the
 * same thirteen derivations on a given array and returns true only if every one matches. Both
 * methods depend on the order of charset, so reordering it makes previously generated codes fail
 * the check.
 */
using System;
using System.ComponentModel;

namespace BelneFen
{
    internal class GraphicsInfo : Component
    {
        /// <summary>
        /// Created by InitializeComponent and disposed by Dispose only when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public GraphicsInfo()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Adding the instance to the container means disposing the container also disposes this
        /// component.
        /// </summary>
        public GraphicsInfo(System.ComponentModel.IContainer container)
        {
            // Required for Windows.Forms Class Composition Designer support
            container.Add(this);
            this.InitializeComponent();
        }

        //constants for calculation
        private const int x = 215655;
        /// <summary>
        /// Add and Multiply only feel each constant's remainder mod 36 (x leaves 15, y 13, z 2);
        /// the largest product, 35 * 6444445, still fits in an int.
        /// </summary>
        private const int y = 6444445;
        private const int z = 99434;
        //mixture of all possible signs, wee need to maintain
        //an order
        private char[] charset = new char[36] { 'K', '3', '2', 'V', 'C', 'S', 'X', '6', '8', '9', 'A',
											   'P', 'E', 'B', 'D', 'Z', 'F', 'G', 'M', 'H', 'J', 'I', 'L',
											   'N', 'O', '1', 'Q', 'R', '0', '5', 'U', 'W', 'Y', '7', '4', 'T'};

        //returns the position of the sign a
        //in the charset field      
        private int GetIndex(char source)
        {
            // Linear scan returning the first match, or -1 when the character is not in charset.
            for (int i = 0; i < this.charset.Length; i++)
            {
                if (source == this.charset[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private char Multiply(char source, int f)
        {
            int posOfA = 0;
            int alpha = 0;
            int retvalpha = GetIndex(source);
            // Example: index 2 with y gives 12888890, which is not below 36, so the result is
            // charset[12888890 % 36] = charset[26].
            posOfA = retvalpha * Math.Abs(f);

            if (posOfA < this.charset.Length)
            {
                return this.charset[posOfA];
            }

            alpha = posOfA % this.charset.Length;
            return this.charset[alpha];

        }

        private char Add(char source, int f)
        {
            int posOfA2 = 0;
            int posOfretval = 0;

            posOfretval = GetIndex(source);
            // Example: index 30 with z gives 99464, and 99464 % 36 = 32.
            posOfA2 = posOfretval + Math.Abs(f);

            if (posOfA2 < this.charset.Length)
            {
                return charset[posOfA2];
            }

            return charset[posOfA2 % this.charset.Length];
        }

        private char Sub(char source, int f)
        {
            int posOfA3 = 0;
            int posOfretval2 = 0;

            posOfretval2 = GetIndex(source);
            // Unlike Add and Multiply, f is used without Math.Abs.
            posOfA3 = posOfretval2 - f;

            if (posOfA3 >= 0)
            {
                return charset[posOfA3];
            }

            // The C# remainder keeps the sign: index 0 minus z gives -99434, the remainder is -2,
            // and the result is charset[35 - 2] = charset[33].
            int neganew1 = posOfA3 % charset.Length;
            return charset[charset.Length - 1 + neganew1];
        }

        //sets the 16 char long info about the graphics
        //inorder to have platform independt graphics size
        //this 16 chars have to be added as plotencoding
        public char[] SetInfo()
        {
            //random generator
            Random ran = new Random((int)DateTime.Now.Ticks);
            // Seeded from the truncated tick count, so two calls within the same tick yield the
            // same code.
            char[] retvalarray = new char[16];
            int oneran = 0;
            int theran = 0;
            int elran = 0;

            oneran = ran.Next(0, charset.Length);
            theran = ran.Next(0, charset.Length);
            elran = ran.Next(0, charset.Length);

            retvalarray[1] = charset[oneran];
            retvalarray[4] = charset[theran];
            retvalarray[11] = charset[elran];

            // Each position is derived from a seed or an earlier result, so 5 must precede 6, 6
            // precede 7, 9 precede 8 and 10, 12 precede 13, and 14 precede 15.
            retvalarray[0] = Sub(retvalarray[1], y);
            retvalarray[2] = Multiply(retvalarray[11], y);
            retvalarray[3] = Sub(retvalarray[4], z);

            retvalarray[5] = Multiply(retvalarray[4], z);

            retvalarray[6] = Add(retvalarray[5], x);
            retvalarray[7] = Add(retvalarray[6], x);

            retvalarray[9] = Multiply(retvalarray[4], x);

            retvalarray[8] = Add(retvalarray[9], y);
            retvalarray[10] = Add(retvalarray[9], z);

            retvalarray[12] = Sub(retvalarray[1], x);
            retvalarray[13] = Add(retvalarray[12], z);

            retvalarray[14] = Multiply(retvalarray[11], x);

            retvalarray[15] = Add(retvalarray[14], y);

            return retvalarray;
        }

        //getinfo, in char array you have to add the encodings read from the file
        //this algorithms checks the ploterencodings
        //if the return value is false, there was an error
        //if it is true, it went alright 
        public bool GetInfo(char[] source)
        {
            // Checked before any indexing, so arrays of the wrong length return false.
            if (source.Length != 16)
            {
                return false;
            }
            // Mirrors SetInfo's derivations one for one; changing a rule there requires the same
            // change here, and the first mismatch returns false.
            if (source[0] != Sub(source[1], y))
                return false;
            if (source[2] != Multiply(source[11], y))
                return false;
            if (source[3] != Sub(source[4], z))
                return false;
            if (source[5] != Multiply(source[4], z))
                return false;
            if (source[6] != Add(source[5], x))
                return false;
            if (source[7] != Add(source[6], x))
                return false;
            if (source[9] != Multiply(source[4], x))
                return false;
            if (source[8] != Add(source[9], y))
                return false;
            if (source[10] != Add(source[9], z))
                return false;
            if (source[12] != Sub(source[1], x))
                return false;
            if (source[13] != Add(source[12], z))
                return false;
            if (source[14] != Multiply(source[11], x))
                return false;
            if (source[15] != Add(source[14], y))
                return false;

            return true;
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
