using System;

namespace Zalmelin.Security.CCVMS.ThirdParty
{
    /// <summary>
    /// Represent an action request on the camera
    /// </summary>
    sealed class CameraAction
    {
        /// <summary>Type of action request.</summary>
        public ActionType Type { get; set; }
        /// <summary>Action parameter.</summary>
        public int ParamInt1 { get; set; }
        /// <summary>Action parameter.</summary>
        public int ParamInt2 { get; set; }
        /// <summary>Action parameter.</summary>
        public string ParamStr1 { get; set; }
        /// <summary>Action parameter.</summary>
        public string ParamStr2 { get; set; }
        /// <summary>Action parameter.</summary>
        public Object ParamObj1 { get; set; }
        /// <summary>Action parameter.</summary>
        public Object ParamObj2 { get; set; }

        /// <summary>
        /// To string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Int parameters are always printed, even when zero; string and object parameters only
            // when not null.
            string str = Type.ToString() + "(";
            str += "int1=" + ParamInt1;
            str += ",int2=" + ParamInt2;
            if (ParamStr1 != null)
                str += ",str1=" + ParamStr1;
            if (ParamStr2 != null)
                str += ",str2=" + ParamStr2;
            if (ParamObj1 != null)
                str += ",obj1=" + ParamObj1;
            if (ParamObj2 != null)
                str += ",obj2=" + ParamObj2;

            return str + ")";
        }
    }
}
