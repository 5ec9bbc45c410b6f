// PlotPadInstaller.cs

using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Windows.Forms;

namespace BelneFen.Installation
{
    [RunInstaller(true)]
    public class PlotPadInstaller : System.Configuration.Install.Installer
    {
        /// <summary>
        /// This is static so that Commit can reuse the key read in Install. RegisterProduct may
        /// replace it with the padded evaluation value.
        /// </summary>
        private static string key = "";
        private static string installDir = "";
        private const string version = "PlotPad";
        /// <summary>
        /// These factors feed the GetInfo relations. Changing any of them changes which keys are
        /// valid.
        /// </summary>
        private const int x = 215655;
        private const int y = 6444445;
        private const int z = 99434;

        private int keyvalid;

        /// <summary>
        /// The position of each character, not its code, is what Add, Sub and Multiply work on.
        /// Reordering this table changes which keys GetInfo accepts.
        /// </summary>
        private char[] charset = new char[36] { 'K', '3', '2', 'V', 'C', 'S', 'X', '6', '8', '9', 'A', 'P',
                                                'E', 'B', 'D', 'Z', 'F', 'G', 'M', 'H', 'J', 'I', 'L', 'N', 
                                                'O', '1', 'Q', 'R', '0', '5', 'U', 'W', 'Y', '7', '4', 'T'};

        public PlotPadInstaller()
        {
            Committed += new InstallEventHandler(MyInstaller_Committed);
            Committing += new InstallEventHandler(MyInstaller_Committing);
        }

        private void MyInstaller_Committing(object sender, InstallEventArgs e)
        {
        }

        private void MyInstaller_Committed(object sender, InstallEventArgs e)
        {
        }

        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);

            // The key comes from the setup dialog's "SerialKey" parameter. Install stops with an
            // InstallException when CheckKey returns -1, which aborts the setup.
            key = Context.Parameters["SerialKey"];
            installDir = Context.Parameters["installtarget"];

            keyvalid = CheckKey(key);
            if (keyvalid == -1)
            {
                InstallException ex = new InstallException("Registration Code is not valid. Please try again or contact dealer.");
                throw (ex);
            }
        }

        public override void Commit(IDictionary savedState)
        {
            string message = "";

            base.Commit(savedState);

            // This is re-evaluated here because keyvalid is an instance field and Commit does not
            // rely on its value from Install.
            keyvalid = CheckKey(key);
            RegisterProduct();
            // Only the evaluation key (0) adds the 30-day notice. A full key (1) shows just the
            // general text.
            if (keyvalid == 0)
            {
                message += "This evaluation version is valid for 30 days.\n";
            }

            message += "Please read readme.txt in the installation folder to get further information about the installation,\n";
            message += "the product itself and about IDE-integration in MS VisualStudio.\n\n";
            message += "Please pay attention to the documentation of the component as well.";
            
            MessageBox.Show(message, "Thank your for using PlotPad!");
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            UnregisterProduct();
        }

        /// <summary>
        /// Checks the key if it is valid.
        /// </summary>
        /// <param name="key">Product key.</param>
        /// <returns>-1 if key is not valid. 
        /// 0 if key is EVAL. 
        /// 1 if key contains valid program data.</returns>
        private int CheckKey(string key)
        {
            char[] keydata = key.ToCharArray();
            int ret = 0;

            // The exact string "EVAL" is accepted before any format check, even though it is not
            // 16 characters long.
            if (key == "EVAL")
            {
                // This is the evaluation version
                ret = 0;
            }
            else if (GetInfo(keydata))
            {
                // valid key: full version
                ret = 1;
            }
            else
            {
                // invalid key
                ret = -1;
            }

            return ret;
        }

        /// <summary>
        /// Checks if the specified product has been registered before and removes the specified product id
        /// </summary>
        private void UnregisterProduct()
        {
            // The key is opened writable because DeleteValue is called on it below.
            RegistryKey userInfo = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Usersysinfo").OpenSubKey("7a3cdaa2-89e3-42e0-a8ca-17dbf8770775",true);
            if(userInfo!=null)
            {
                string[] valueNames = userInfo.GetValueNames();
                for(int i=0; i<valueNames.Length; i++)
                {
                    // Delete only registry entries. Do not delete UserBackColor
                    if(valueNames[i]!="UserBackColor")
                    {
                        userInfo.DeleteValue(valueNames[i]);
                    }
                }
            }
        }
        
        /// <summary>
        /// "Registers" the specified product
        /// </summary>
        private void RegisterProduct()
        {
            // The evaluation key is expanded to 16 characters so that the registry always receives
            // the same 16 indexed values as a full key.
            if (key == "EVAL") key = "EVALEVALEVALEVAL";

            char[] keyData = key.ToCharArray();

            // Check if first time running (check for unique key)
            bool uniqueKey = true;

            RegistryKey rk = null;

            // Check main key
            RegistryKey hklm = Registry.LocalMachine.CreateSubKey("Software");
            hklm = Registry.LocalMachine.CreateSubKey("Software").CreateSubKey("Microsoft");
            // Check sub key (implementation key)
            rk = hklm.CreateSubKey("Usersysinfo", RegistryKeyPermissionCheck.ReadWriteSubTree).CreateSubKey("7a3cdaa2-89e3-42e0-a8ca-17dbf8770775"); ;

            // Any existing UserBackColor value marks an earlier installation. In that case its
            // original timestamp is kept and not overwritten.
            if (hklm != null)
            {
                string[] RegKeys = rk.GetValueNames();
                foreach (string key in RegKeys)
                {
                    if (key == "UserBackColor")
                    {
                        uniqueKey = false;
                    }
                }

                // Save data for new product
                for (int j = 0; j < keyData.Length; j++)
                {
                    // Each character is stored as its character code in a QWord named "[0]"
                    // through "[15]". A later install overwrites these values in place.
                    rk.SetValue("[" + j.ToString() + "]", Convert.ToUInt64(keyData[j]), RegistryValueKind.QWord);
                }
                // Save mark to identify "unique" product installation
                if (uniqueKey)
                {
                    // The current time in ticks is written only on the first install. This value
                    // is the first-install mark.
                    rk.SetValue("UserBackColor", DateTime.Now.Ticks, RegistryValueKind.QWord);
                }
            }
        }

        /// <summary>
        /// Get the index of the character in the charset.
        /// </summary>
        /// <param name="source">Character due to which index should be determined.</param>
        /// <returns>Index of character in the charset. If character is not contained
        /// in charset the return value will be -1.</returns>
        private int GetIndex(char source)
        {
            // Lookup is a linear scan over the 36 entries. The characters must stay unique, or
            // only the first match is ever found.
            for (int i = 0; i < charset.Length; i++)
            {
                if (source == this.charset[i])
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Multiplies a character by a number and returns the character corresponding
        /// to the product. If index of new character is greater than length of charset
        /// the modular division will be returned.
        /// </summary>
        /// <param name="source">Character to multiply.</param>
        /// <param name="f">Number to multiply.</param>
        /// <returns>Product of character and number.</returns>
        private char Multiply(char source, int f)
        {
            int i = 0;
            int mod = 0;
            int sourceIndex = GetIndex(source);

            // calculate the temporary product
            i = sourceIndex * Math.Abs(f);

            // calculate the real product index if needed
            if (i < this.charset.Length)
            {
                // return the real product index
                return this.charset[i];
            }
            else
            {
                // if too high do modular division
                mod = i % this.charset.Length;
                //calculate the real product index with modular division
                return this.charset[mod];
            }
        }

        /// <summary>
        /// Adds a character to a number and returns the character corresponding
        /// to the sum. If index of new character is greater than length of charset
        /// the modular division will be returned.
        /// </summary>
        /// <param name="source">Character to add to.</param>
        /// <param name="f">Number to add.</param>
        /// <returns>Sum of character and number.</returns>
        private char Add(char source, int f)
        {
            int i = 0;

            // calculate the temporary result
            i = GetIndex(source) + Math.Abs(f);

            // return result character if possible
            if (i < this.charset.Length)
            {
                return this.charset[i];
            }
            else
            {
                // if not possible return modular division
                return this.charset[i % this.charset.Length];
            }
        }

        /// <summary>
        /// Subtracts a number from character and returns the character corresponding
        /// to the difference. If index of new character is less than zero
        /// the modular division will be used.
        /// </summary>
        /// <param name="source">Character to subtract from.</param>
        /// <param name="f">Number to subtract.</param>
        /// <returns>Difference of character and number.</returns>
        private char Sub(char source, int f)
        {
            int i = 0;

            // calculate the temporary result
            i = GetIndex(source) - f;

            // return result character if possible
            if (i >= 0)
            {
                return this.charset[i];
            }
            else
            {
                // if not possible return modular division
                int mod = i % this.charset.Length;

                // calculate the real index regarding the modular index
                return this.charset[this.charset.Length - 1 + mod];
            }
        }
        
        /// <summary>
        /// Returns if key is valid.
        /// </summary>
        /// <param name="source">Contains version data.</param>
        /// <returns>True if key is valid. False if key is invalid.</returns>
        public bool GetInfo(char[] source)
        {

            // count the characters of the key
            if (source.Length != 16)
            {
                return false;
            }
            // every character must be part of the charset
            for (int i = 0; i < source.Length; i++)
            {
                if (GetIndex(source[i]) == -1)
                {
                    return false;
                }
            }
            // Each check compares one key position with a character derived from another position,
            // so a key passes only when all thirteen relations hold. The first failing relation
            // returns false, and later positions are not examined.
            if (source[0] != Sub(source[1], PlotPadInstaller.y))
            {
                return false;
            }
            if (source[2] != Multiply(source[11], PlotPadInstaller.y))
            {
                return false;
            }
            if (source[3] != Sub(source[4], PlotPadInstaller.z))
            {
                return false;
            }
            if (source[5] != Multiply(source[4], PlotPadInstaller.z))
            {
                return false;
            }
            if (source[6] != Add(source[5], PlotPadInstaller.x))
            {
                return false;
            }
            if (source[7] != Add(source[6], PlotPadInstaller.x))
            {
                return false;
            }
            if (source[9] != Multiply(source[4], PlotPadInstaller.x))
            {
                return false;
            }
            // Position 8 is derived from position 9, which is itself tied to position 4 just
            // above.
            if (source[8] != Add(source[9], PlotPadInstaller.y))
            {
                return false;
            }
            if (source[10] != Add(source[9], PlotPadInstaller.z))
            {
                return false;
            }
            if (source[12] != Sub(source[1], PlotPadInstaller.x))
            {
                return false;
            }
            if (source[13] != Add(source[12], PlotPadInstaller.z))
            {
                return false;
            }
            if (source[14] != Multiply(source[11], PlotPadInstaller.x))
            {
                return false;
            }
            if (source[15] != Add(source[14], PlotPadInstaller.y))
            {
                return false;
            }
            return true;
        }
    }
}
