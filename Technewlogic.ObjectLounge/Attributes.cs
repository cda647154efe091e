using System;

namespace Technewlogic.ObjectLounge
{
    /// <summary>
    /// Names the field that holds an entity's identity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IdentityAttribute : Attribute
    {
        public IdentityAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; private set; }
    }

    /// <summary>
    /// Marks a property whose entities belong to the entity that holds them: they leave the store with it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CompositionAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks the property that the engine points at the entity whose composition holds this one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MasterRefAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a reference that may point only at an entity in the store, or be null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AggregationAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a property of the application context that the engine fills with the stored entities of its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EntityCollectionAttribute : Attribute
    {
    }
}
