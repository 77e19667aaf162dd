/*
 * Models a chain of IF conditions and converts it to and from text. Each condition holds an
 * attribute id, a comparison operator, a function number and a trailing logic operator. ToString
 * and FromString use a compact form with quoted attribute ids. ToNiceString builds a readable form
 * with word operators. The list derives from BindingList, so adding or clearing items raises
 * ListChanged for bound controls.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;


namespace Weltezo.Personality
{
    #region ConditionIf
    public class ConditionIf
    {
        // Generic conditional UI options
        public ConditionIf(string attributeId, string mathOperator, int functionId, string logicOperator)
        {
            this.attributeId = attributeId;
            this.mathOperator = mathOperator;
            this.functionId = functionId;
            this.logicOperator = logicOperator;
        }

        public ConditionIf(ConditionIf source)
        {
            this.attributeId = source.attributeId;
            this.mathOperator = source.mathOperator;
            this.functionId = source.functionId;
            this.logicOperator = source.logicOperator;
        }


        public string AttributeID
        {
            get { return attributeId; }
            set { attributeId = value; }
        }

        public int FunctionID
        {
            get { return functionId; }
            set { functionId = value; }
        }

        public bool ContainsAndOperator
        {
            get
            {
                // Only the exact symbol "&&" counts, so a stored "AND" would return false.
                return (logicOperator == "&&");
            }
        }


        public string ToNiceString()
        {
            // Operators not in the switch pass through unchanged, for example "<" stays "<".
            string NiceMathOperator = mathOperator;
            switch (NiceMathOperator)
            {
                case "==":
                    NiceMathOperator = "=";
                    break;
                case "!=":
                    NiceMathOperator = "<>";
                    break;
            }

            string NiceLogicOperator = logicOperator;
            switch (NiceLogicOperator)
            {
                case "||":
                    NiceLogicOperator = "OR";
                    break;
                case "&&":
                    NiceLogicOperator = "AND";
                    break;
                case "!":
                    NiceLogicOperator = "NOT";
                    break;
            }

            // Trim any trailing spaces
            return string.Format("{0} {1} {2} {3}", attributeId, NiceMathOperator, functionId, NiceLogicOperator).TrimEnd();
        }


        public override string ToString()
        {
            // For attribute Mood, operator ">=", function 3 and logic "&&" this gives 'Mood'>=3&&.
            // The quotes mark where each condition starts.
            return string.Format("'{0}'{1}{2}{3}", attributeId, mathOperator, functionId, logicOperator);
        }

        #region PrivateVariables

        private string logicOperator;
        private string mathOperator;
        private string attributeId;
        private int functionId;

        #endregion

    }

    #endregion


    /// <summary>
    /// List of IF-Conditions
    /// </summary>
    public class ConditionIfList : BindingList<ConditionIf>
    {
        public void FromNiceString(string ConditionStr)
        {
        }

		public void FromString (string ConditionStr)
		{
			// For 'Mood'>=3&&'Age'<5 the first match yields Mood, >=, 3, && and the second Age, <,
			// 5 with an empty logic operator.
			MatchCollection matches = conditionIfRegEx.Matches(ConditionStr);

			// Clearing first makes parsing a replacement, so an empty string leaves an empty list.
			// A digit run too large for int makes int.Parse throw after the list is already
			// cleared.
			this.Clear();

			foreach (Match myMatch in matches)
			{
				this.Add (new ConditionIf(myMatch.Groups[1].Value, myMatch.Groups[2].Value, int.Parse(myMatch.Groups[3].Value), myMatch.Groups[4].Value));
			}
		}


        /// <summary>
        /// Convert condition expressions into a text string
        /// </summary>
		public string ToNiceString ()
		{
			string strRet = null;

			strRet = "";
			foreach (ConditionIf effectIf in Items)
			{
				// Every condition is followed by a space, and the final one is trimmed below.
				strRet = strRet + effectIf.ToNiceString() + " ";
			}

			// Trim off any trailing spaces
			strRet = strRet.TrimEnd();

			return strRet;
		}

		public override string ToString ()
		{
			string strRet = null;
			strRet = string.Empty;

			foreach (ConditionIf effectIf in Items)
			{
				// No separator is added, because the quote before each attribute id delimits
				// conditions for FromString.
				strRet += effectIf.ToString ();
			}

			return strRet;
		}

        /// <summary>
        /// Group 2 is lazy, so it stops at the first digit run. Group 4 excludes quotes, so it ends
        /// where the next condition begins.
        /// </summary>
        private Regex conditionIfRegEx = new Regex(@"'(.*?)'(.*?)([0-9]+)([^']*)");

        /// <summary>
        /// Regular expression matching NiceString
        /// </summary>
        private Regex conditionIfNiceRegEx = new Regex("(.*) (.*) ([0-9]+) (.*) ");

    }

}
