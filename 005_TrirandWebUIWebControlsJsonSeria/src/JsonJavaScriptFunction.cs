namespace Trirand.Web.UI.WebControls.JsonSerializationClasses {
    internal class JsonJavaScriptFunction {
        string _name;

        /// <summary>
        /// The JS function to be serialized
        /// </summary>
        /// <param name="name">the name of the JS function</param>
        public JsonJavaScriptFunction(string name) {
            _name = name;
        }

    }
}
