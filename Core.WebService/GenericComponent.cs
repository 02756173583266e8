using System;
using System.Collections.Generic;
using System.Reflection;
using Welririx.Core.Business;

namespace Welririx.Core.WebServiceUtilities
{
    /// <summary>
    /// Some properties of a component, by name, in a form any client can read: the class's full name and
    /// the property values.
    /// </summary>
    [Serializable]
    public class GenericComponent
    {
        public string TypeName { get; set; }

        public List<GenericProperty> Properties { get; set; } = new List<GenericProperty>();
    }

    /// <summary>One property of a GenericComponent.</summary>
    [Serializable]
    public class GenericProperty
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// GenericComponents, as the generated Load methods return the properties a client asks for.
    /// </summary>
    [Serializable]
    public class GenericComponentCollection : List<GenericComponent>
    {
        /// <summary>
        /// Holds only oComponent, as a GenericComponent with the public properties named in aProperties (any
        /// case); a name the component has no property for throws.
        /// </summary>
        public void Fill(string[] aProperties, IComponent oComponent)
        {
            GenericComponent oGeneric = new GenericComponent { TypeName = oComponent.GetType().FullName };
            foreach (string sName in aProperties)
            {
                PropertyInfo oProperty = oComponent.GetType().GetProperty(sName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (oProperty == null)
                {
                    throw new ArgumentException(oGeneric.TypeName + " has no property " + sName);
                }
                oGeneric.Properties.Add(new GenericProperty { Name = oProperty.Name, Value = oProperty.GetValue(oComponent, null) });
            }
            Clear();
            Add(oGeneric);
        }
    }
}
