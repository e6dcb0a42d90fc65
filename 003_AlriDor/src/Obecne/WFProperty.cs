using System;

namespace AlriDor.Obecne
{
    /// <summary>
    /// Atribut který je aplikován na properties (user controls)
    /// (Atributy viditelné ve Workflow designeru)
    /// </summary>
    [AuthorAttribute("AB", "2016-07-14")]
    [AttributeUsage(AttributeTargets.All)]
    public class WFPropertyAttribute : Attribute
    {
        
        /// <summary>
        /// Veřejný konstruktor.
        /// </summary>
        public WFPropertyAttribute()
        {
        }

    }

    /// <summary>
    /// Atribut který je aplikován na properties (user controls)
    /// (Atributy viditelné ve Workflow designeru)
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class WFPropertyAttributeParalelNadriz : Attribute
    {

        /// <summary>
        /// Veřejný konstruktor.
        /// </summary>
        public WFPropertyAttributeParalelNadriz()
        {
        }

    }

    /// <summary>
    /// Atribut který je aplikován na properties (user controls)
    /// (Atributy viditelné ve Workflow designeru)
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class WFPropertyAttributeParalelPodriz : Attribute
    {

        /// <summary>
        /// Veřejný konstruktor.
        /// </summary>
        public WFPropertyAttributeParalelPodriz()
        {
        }

    }
    /// <summary>
    /// Atribut který je ve Workflow designeru zobrazen jako "Stav atributu"
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class WFPropertyStavuAttribute : Attribute
    {
        /// <summary>
        /// Veřejný konstruktor.
        /// </summary>
        public WFPropertyStavuAttribute()
        {
        }
    }
}
