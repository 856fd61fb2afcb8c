/*
 * Carries a value to display together with its unit text and formats the two as "value unit";
 * either part may be missing.
 */
using System;
using CALDAZA;

namespace MPI
{
    //*****************************************************************************
    public struct StructShowData
    //*****************************************************************************
    {
        public StructShowData(object objData, string strUnit) : this()
        {
            M_objData   = objData;
            M_strUnit   = strUnit;
        }
        /// <summary>
        /// Empty when the value is null or its text is only whitespace; the unit is not considered.
        /// </summary>
        public bool IsEmpty { get { if (string.IsNullOrEmpty(M_strData.Trim())) { return true; } else { return false; } } }
        public object M_objData { get; private set; }
        public string M_strUnit { get; private set; }

        public string M_strData
        {
            get
            {
                if (M_objData != null)
                {
                    return M_objData.ToString();
                }
                return "";
            }
        }

        public override string ToString()
        {
            // A null value prints "" even when a unit is set. For example, 12.5 with "mm" gives
            // "12.5 mm", and without a unit just "12.5", with the number text following the
            // current culture.
            if (this.M_objData != null)
            {
                if (string.IsNullOrEmpty(this.M_strUnit))
                {
                    return M_objData.ToString();
                }
                else
                {
                    return string.Format("{0} {1}", M_objData.ToString(), M_strUnit);
                }
            }
            return "";
        }
    }
}
