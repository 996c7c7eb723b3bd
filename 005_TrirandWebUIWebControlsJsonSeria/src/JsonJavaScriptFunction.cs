namespace Trirand.Web.UI.WebControls.JsonSerializationClasses {
    internal class JsonJavaScriptFunction {
        string _name;

        /// <summary>
        /// The JS function ot be serialized
        /// </summary>
        /// <param name="name">the name of the JS function</param>
        public JsonJavaScriptFunction(string name) {
            // Kept exactly as given; null or empty names are accepted.
            _name = name;
        }

    }
}
