/*
 * Holds one trace entry: the class and method it came from, plus optional free text and an
 * optional attached object, and ZalmezoCallParameters.SetTrace collects these entries for a
 * thread. The four constructors differ only in which optional parts they take, and any part not
 * passed is set to null.
 */
namespace Zalmezo.Mobile.Helper
{
    public class Trace
    {
        #region Properties

        public string className { get; set; }

        public string methodName { get; set; }

        public string text { get; set; }

        /// <summary>
        /// Any value or null, kept as object, so its runtime type is whatever the caller passed.
        /// </summary>
        public object objects { get; set; }

        #endregion Properties

        #region Contructors

        public Trace(string className, string methodName)
        {
            this.className = className;
            this.methodName = methodName;
            this.text = null;
            this.objects = null;
        }

        public Trace(string className, string methodName, string text)
        {
            this.className = className;
            this.methodName = methodName;
            this.text = text;
            this.objects = null;
        }

        public Trace(string className, string methodName, object objects)
        {
            this.className = className;
            this.methodName = methodName;
            this.text = null;
            this.objects = objects;
        }

        public Trace(string className, string methodName, string text, object objects)
        {
            this.className = className;
            this.methodName = methodName;
            this.text = text;
            this.objects = objects;
        }

        #endregion Contructors
    }
}
