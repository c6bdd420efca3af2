/*
 * Base for timed effects whose subclasses expose public fields as named parameters. Visable
 * decides from Start and Stop whether the effect shows. GetParameter, SetParam and LoadParameter
 * reach those fields by name through reflection, and LoadParameter first converts XML attribute
 * text to the field's type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Talnetec.Glue {
    using Talnetec.Glue.Logging;
    
    public class Effect {
        public string Name;
        public uint StartSequence;
        public uint StartRow;
        public TimeSpan Start, Stop ;
        public bool Running;
        public bool Inited;     // set in visable()
        public Dictionary<string, Effect> subEffects;
        /// <summary>
        /// The constructor leaves this null.
        /// </summary>
        public Dictionary<string, Parameter> Parameters;
        public Material Material;
        public Texture RenderTarget;
        public Console console;
        
        public Effect() {
            console = new Console();
            console.WriteLine("effect contructor called");
            RenderTarget = null;
            subEffects = new Dictionary<string, Effect>();
            Inited = false; 
            this.Material = null;
        }

        /// <summary>
        /// Returns true only when Start &lt; t &lt;= Stop. Inited turns true once t passes Start,
        /// even if t is already past Stop.
        /// </summary>
        public bool Visable(TimeSpan t) {
            bool retval = false;
            if (Start < t) {
                if (!Inited) Inited = true;
                if (Stop >= t) retval = true;
            }
            return retval;
        }

        public virtual void Init() {
        }

        public virtual object Draw() {
            return null;
        }

        public Parameter GetParameterAttribute(string key) {
            // Returns the Parameter attribute of the first member named key, or null if that
            // member has none. An unknown key gives an empty array, and indexing it throws.
            return (Parameter)Parameter.GetCustomAttribute(GetType().GetMember(key)[0], typeof(Parameter));
        }

        public T GetParameter<T>(string key) {
            Type myType = GetType();
            // Looks up fields on the runtime type, so subclass fields count. The cast to T throws
            // if T differs from the field's type.
            FieldInfo fi = myType.GetField(key);
            if (fi == null) {
                throw new Exception("" + myType + " does not have the parameter: \"" + key + "\"");
            }
            return (T)fi.GetValue(this);
        }

        public void SetParam<T>(string key, T value) {
            Type myType = GetType();
            FieldInfo fi = myType.GetField(key);
            if (fi == null) {
                throw new Exception("" + myType + " does not have the parameter: \"" + key + "\"");
            }
            // SetValue throws if the value does not fit the field's type.
            fi.SetValue(this, value);
        }

        public void SyncParameters() {
        }
        public override string ToString() {
            return "effect[" + Name + "] ";
        }

        public void LoadParameter(XmlNode node) {
            // A missing name, type or value attribute makes GetNamedItem return null, and the
            // InnerText access then throws.
            string paramName = node.Attributes.GetNamedItem("name").InnerText;
            // The type text must match one of these labels exactly, and any other value throws.
            switch (node.Attributes.GetNamedItem("type").InnerText) {
                case "function":
                    Parser p = new Parser(node.Attributes.GetNamedItem("value").InnerText);
                    p.SetSample(Parser.EventChannels);

                    this.SetParam<Parser>(paramName, p);
                    break;
                case "texture":
                    this.SetParam<Texture>(paramName, TextureManager.Get(node.Attributes.GetNamedItem("value").InnerText));
                    break;
                case "System.String":
                    this.SetParam<string>(paramName, node.Attributes.GetNamedItem("value").InnerText);
                    break;
                case "System.Int32":
                    // Convert.ToInt32 and Convert.ToSingle throw on text that is not a number.
                    this.SetParam<int>(paramName, System.Convert.ToInt32(node.Attributes.GetNamedItem("value").InnerText));
                    break;
                case "System.float":
                    this.SetParam<float>(paramName, System.Convert.ToSingle(node.Attributes.GetNamedItem("value").InnerText));
                    break;
                default:
                    throw new Exception("(loadEffect) unknown parameter type : " + node.Name + " = " + node.InnerText);
            }
        }
    }
    /// <summary>
    /// Attribute read by GetParameterAttribute, holding Name, Description, Min, Max and Strings.
    /// </summary>
    public class Parameter : Attribute {
        public string Name;
        public string Description;
        public float Min, Max;
        public string[] Strings;
      
        public Parameter() {
        }
    }
}
