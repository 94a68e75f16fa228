using System;
using System.Reflection;

namespace UtilsStandard
{
    /// <summary>
    /// Some static helper functions
    /// </summary>
    public static class ClassHelper
    { 
        /// <summary>
        /// true when obj is not null.
        /// </summary>
        public static bool IsAssigned(this object obj)
        {
            return obj != null;
        }

        #region Code reduction functions
        /// <summary>
        /// Copy a parent class to a child class based on the base classes type.
        /// To reduce code for many classes with the same base class.
        /// NOTE: ONLY MEMBERS OF THE BASETYPE OF THE DESTINATION
        /// CLASS ARE COPIED, AS ALL BASE MEMBERS ARE NOT COPIED!
        /// </summary>
        /// <typeparam name="tt">Target type of derived class.</typeparam>
        /// <typeparam name="tb">Source type of parent class.</typeparam>
        /// <param name="baseClass">Instance of the parent class</param>
        /// <returns></returns>
        public static tt CopyFromBase<tt, tb>(tb baseClass)
        {
            tt objFromBase = default(tt);

            // A null source returns default(tt), which is null for reference types.
            if (baseClass != null)
            {
                // tt needs a public parameterless constructor, otherwise Activator.CreateInstance
                // throws.
                objFromBase = (tt)Activator.CreateInstance(typeof(tt));

                // Only the direct base type of tt is read. GetFields returns private fields
                // declared on that type but not those of types further up, so those stay at their
                // defaults.
                FieldInfo[] baseClassFields = objFromBase.GetType().BaseType.GetFields(
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

                foreach (FieldInfo field in baseClassFields)
                {
                    // This is a shallow copy, so reference fields end up shared. GetValue throws
                    // if baseClass is not an instance of that base type.
                    field.SetValue(objFromBase, field.GetValue(baseClass));
                }
            }
            return objFromBase;
        }

        /// <summary>
        /// Copies the fields of a derived class to another of the same kind.
        /// Reduces code for many classes with large amount of fields.
        /// BUT: NOT RECOMMENDED, AS EXPLICIT COPIES ARE FASTER!
        /// </summary>
        /// <typeparam name="T">Type of the classes.</typeparam>
        /// <param name="source">Source instance of the class.</param>
        /// <param name="destination">Destination instance of the class.</param>
        public static void CopyFields<T>(T source, T destination)
        {
            // Uses the runtime type of source, so destination must be that type or derived from
            // it, or SetValue throws. A null source throws here.
            FieldInfo[] srcFields = source.GetType().GetFields(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            foreach (FieldInfo field in srcFields)
            {
                field.SetValue(destination, field.GetValue(source));
            }
        }

        /// <summary>
        /// Copies the fields of a derived class to another of another kind.
        /// Reduces code for many classes with large amount of fields.
        /// BUT: NOT RECOMMENDED AS EXPLICIT COPIES ARE FASTER!
        /// Use this only, if your classes are extremely large and you want to
        /// safe some space.
        /// </summary>
        /// <typeparam name="Ts">Type of the source class.</typeparam>
        /// <typeparam name="Td">Type of the destination class.</typeparam>
        /// <param name="source">Source instance of the class.</param>
        /// <param name="destination">Destination instance of the class.</param>
        public static void CopyFields<Ts, Td>(Ts source, Td destination)
        {
            FieldInfo[] srcFields = source.GetType().GetFields(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            FieldInfo[] destFields = destination.GetType().GetFields(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            foreach (FieldInfo srcField in srcFields)
            {
                // Search for field in destination object with the same name
                FieldInfo destField = Array.Find<FieldInfo>(
                    destFields, p => p.Name == srcField.Name);

                // Matching is by name only, so a same-named field of another type makes SetValue
                // throw. Backing fields of auto-properties match too.
                if (destField != null)
                {
                    destField.SetValue(destination, srcField.GetValue(source));
                }
            }
        }
        #endregion


        #region Code reduction functions

        /// <summary>
        /// Copies the properties of a derived class to another of another kind.
        /// BUT: NOT RECOMMENDED AS EXPLICIT COPIES ARE FASTER!
        /// Use this only, if your classes are extremely large and you want to
        /// safe some space.
        /// </summary>
        /// <typeparam name="Ts">Type of the source class.</typeparam>
        /// <typeparam name="Td">Type of the destination class.</typeparam>
        /// <param name="source">Source instance of the class.</param>
        /// <param name="destination">Destination instance of the class.</param>
        public static void CopyProperties<Ts, Td>(Ts source, Td destination)
        {
            PropertyInfo[] srcFields = source.GetType().GetProperties(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            PropertyInfo[] destFields = destination.GetType().GetProperties(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo srcField in srcFields)
            {
                // Search for property in destination object with the same name
                PropertyInfo destField = Array.Find<PropertyInfo>(
                    destFields, p => p.Name == srcField.Name);

                if (destField != null)
                {
                    // A matching property without a getter or setter, or an indexer, makes
                    // GetValue or SetValue throw.
                    destField.SetValue(destination, srcField.GetValue(source));
                }
            }
        }
        #endregion
    }
}
