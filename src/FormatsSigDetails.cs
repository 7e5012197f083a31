/*
 * Holds significance-testing settings (three confidence levels, minimum proportion and mean bases,
 * and two total markers) as numeric properties, each paired with a string property for data
 * binding. The string setters parse and round user text into the numeric values and raise
 * PropertyChanged under the string property's name. The getters turn out-of-range numbers into a
 * blank or a fixed default text. Setting a numeric property directly raises no event. The level
 * properties also keep the last raw text entered, so the getters can tell a typed "99" from a
 * partly typed "99.".
 */
using System;
using System.Linq;
using System.ComponentModel;


namespace VeldaTro.Britenix.Portable.Library
{
    public class FormatsSigDetails : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        //stat details
        public double SigLevelA { get; set; }
        public double SigLevelB { get; set; }
        public double SigLevelC { get; set; }

        public double SigMinPropBase { get; set; }
        public double SigMinMeanBase { get; set; }

        public char SigTotalMarkerA { get; set; }
        public char SigTotalMarkerB { get; set; }

        //this is a reasonably good defaults set
        public FormatsSigDetails()
        {
            // Level C at 0 is shown as a blank by StrSigLevelC. SigMinMeanBase is not set here and
            // stays 0, which StrSigMinMeanBase shows as "2".
            SigLevelA = 95;
            SigLevelB = 99;
            SigLevelC = 0; //yes, no option to add it for now.

            // These kept texts start in step with the levels above. The getters only consult them
            // once a level reaches 99.
            StrSigLevelKeepA = "95";
            StrSigLevelKeepB = "99";
            StrSigLevelKeepC = "";

            SigMinPropBase = 30;

            SigTotalMarkerA = '+';
            SigTotalMarkerB = '+';
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }




        //this is to allow the number in, so it can be distinguished from 99 and 99.x using strings
        //all of this makes very limited capabilities if not used in data binding - it's the only
        //place they're used for now.
        private string StrSigLevelKeepA { get; set; }
        private string StrSigLevelKeepB { get; set; }
        private string StrSigLevelKeepC { get; set; }




        /// <summary>
        /// Used in DVM only
        /// </summary>
        public string StrSigLevelA
        {
            // Below 99 the level is shown rounded to a whole number, so 95.4 gives "95". A level
            // of 0 or less, or above 99.9, gives a blank. From 99 up the kept raw text decides:
            // kept "99" shows "99", kept "99." shows "99.", and 99.9 with any other kept text
            // shows "99.9".
            get
            {
                if (SigLevelA <= 0.0 || SigLevelA > 99.9)
                    return "";

                if (SigLevelA < 99.0)
                {
                    return SigLevelA.ToString("0");
                }
                else
                {
                    if (StrSigLevelKeepA == "99")
                        return "99";

                    //have to do something about the 99.9 situation here, not elsewhere
                    if (StrSigLevelKeepA == "99." || SigLevelA != 99.9)
                        return "99.";
                    else
                        return SigLevelA.ToString("0.0");
                }
            }
            set
            {
                // The raw text is stored before any parsing, even when it later fails to parse, so
                // the getter's 99 branch sees exactly what was typed.
                StrSigLevelKeepA = value;

                if (string.IsNullOrEmpty(value.Trim()))
                {
                    // A blank sets 0, which the getter turns back into a blank.
                    SigLevelA = 0.0;
                    OnPropertyChanged("StrSigLevelA");
                }
                else
                {
                    double dValue;
                    // Text that fails to parse leaves SigLevelA unchanged and raises no event.
                    if (Double.TryParse(value, out dValue))
                    {
                        // Formatting to one decimal and parsing back rounds the level, so "95.46"
                        // becomes 95.5 and "99." becomes 99.0.
                        string strValue = dValue.ToString("0.0");
                        SigLevelA = double.Parse(strValue);
                        OnPropertyChanged("StrSigLevelA");
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as StrSigLevelA, applied to SigLevelB and its kept text.
        /// </summary>
        public string StrSigLevelB
        {
            get
            {
                if (SigLevelB <= 0.0 || SigLevelB > 99.9)
                    return "";

                if (SigLevelB < 99.0)
                {
                    return SigLevelB.ToString("0");
                }
                else
                {
                    if (StrSigLevelKeepB == "99")
                        return "99";

                    //have to do something about the 99.9 situation here, not elsewhere
                    if (StrSigLevelKeepB == "99." || SigLevelB != 99.9)
                        return "99.";
                    else
                        return SigLevelB.ToString("0.0");
                }
            }
            set
            {
                StrSigLevelKeepB = value;
                if (string.IsNullOrEmpty(value.Trim()))
                {
                    SigLevelB = 0.0;
                    OnPropertyChanged("StrSigLevelB");
                }
                else
                {
                    double dValue;
                    if (Double.TryParse(value, out dValue))
                    {
                        string strValue = dValue.ToString("0.0");
                        SigLevelB = double.Parse(strValue);
                        OnPropertyChanged("StrSigLevelB");
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as StrSigLevelA, applied to SigLevelC and its kept text.
        /// </summary>
        public string StrSigLevelC
        {
            get
            {
                if (SigLevelC <= 0.0 || SigLevelC > 99.9)
                    return "";

                if (SigLevelC < 99.0)
                {
                    return SigLevelC.ToString("0");
                }
                else
                {
                    if (StrSigLevelKeepC == "99")
                        return "99";

                    //have to do something about the 99.9 situation here, not elsewhere
                    if (StrSigLevelKeepC == "99." || SigLevelC != 99.9)
                        return "99.";
                    else
                        return SigLevelC.ToString("0.0");
                }
            }
            set
            {
                StrSigLevelKeepC = value;

                if (string.IsNullOrEmpty(value.Trim()))
                {
                    SigLevelC = 0.0;
                    OnPropertyChanged("StrSigLevelC");
                }
                else
                {
                    double dValue;
                    if (Double.TryParse(value, out dValue))
                    {
                        string strValue = dValue.ToString("0.0");
                        SigLevelC = double.Parse(strValue);
                        OnPropertyChanged("StrSigLevelC");
                    }
                }
            }
        }
       


        public string StrSigMinPropBase
        {
            get
            {
                // Values below 5 or above 100 show as the default "30" rather than their actual
                // number.
                if (SigMinPropBase < 5.0 || SigMinPropBase > 100)
                    return "30";

                return SigMinPropBase.ToString("0");
            }
            set
            {
                if (string.IsNullOrEmpty(value.Trim()))
                {
                    SigMinPropBase = 30;
                    OnPropertyChanged("StrSigMinPropBase");
                }
                else
                {
                    double dValue;
                    if (Double.TryParse(value, out dValue))
                    {
                        // The "0" format rounds to a whole number, so "12.6" stores 13. Unparsable
                        // text changes nothing and raises no event.
                        string strValue = dValue.ToString("0");
                        SigMinPropBase = double.Parse(strValue);
                        OnPropertyChanged("StrSigMinPropBase");
                    }
                }
            }
        }

        public string StrSigMinMeanBase
        {
            get
            {
                // Outside 1 to 100 the text is the default "2", which is also what a blank entry
                // stores.
                if (SigMinMeanBase < 1.0 || SigMinMeanBase > 100.0)
                    return "2";

                return SigMinMeanBase.ToString("0");
            }
            set
            {
                if (string.IsNullOrEmpty(value.Trim()))
                {
                    SigMinMeanBase = 2;
                    OnPropertyChanged("StrSigMinMeanBase");
                }
                else
                {
                    double dValue;
                    if (Double.TryParse(value, out dValue))
                    {
                        string strValue = dValue.ToString("0");
                        SigMinMeanBase = double.Parse(strValue);
                        OnPropertyChanged("StrSigMinMeanBase");
                    }
                }
            }
        }


        public string StrSigTotalMarkerA
        { 
            get { return SigTotalMarkerA.ToString(); } 
            set 
            {
                if (string.IsNullOrEmpty(value.Trim()))
                {
                    SigTotalMarkerA = ' ';
                    OnPropertyChanged("StrSigTotalMarkerA");
                }
                else
                {
                    // Only the first character is kept, and the text is not trimmed first, so "++"
                    // stores '+' and " x" stores a space. Blank text stores a space too.
                    SigTotalMarkerA = value[0];
                    OnPropertyChanged("StrSigTotalMarkerA");
                }
            }
        }

        public string StrSigTotalMarkerB
        {
            get { return SigTotalMarkerB.ToString(); }
            set
            {
                if (string.IsNullOrEmpty(value.Trim()))
                {
                    SigTotalMarkerB = ' ';
                    OnPropertyChanged("StrSigTotalMarkerB");
                }
                else
                {
                    // Same rule as StrSigTotalMarkerA: the first character, or a space for blank
                    // text.
                    SigTotalMarkerB = value[0];
                    OnPropertyChanged("StrSigTotalMarkerB");
                }
            }
        }


    }
}
