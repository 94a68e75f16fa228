namespace UtilsStandard
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Base class for class-defined variables that already uses an INotifyPropertyChanged implementation.
    /// Could be for example for data bindings or serializing a class.
    /// </summary>
    [Serializable]
    public abstract class INotifyPropertyChangedBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Event from INotifyPropertyChanged implementation for updating data bindings,
        /// when some value of the class's variables changes. Its subscribers are not serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #region Code reduction functions

        /// <summary>
        /// Implements the INotifyPropertyChanged event raising and can be used
        /// when some INotifyPropertyChanged's value  changes.
        /// </summary>
        /// <param name="propertyName"></param>
        public virtual void Changed([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Can be used to quickly check, if a property or some of it's sub-properties changed.
        /// </summary>
        /// <param name="e">PropertyChangedEventArgs to check from source ViewModel.</param>
        /// <param name="propertyName">The relevant property of the source object.
        /// Could also only be the top level property name, even if only some of it's children changed.</param>
        /// <returns>true if the property from the source ViewModel changed,
        /// false if the attached PropertyChangedEventArgs was about another class's property</returns>
        public static Boolean HasChanged(PropertyChangedEventArgs e, string propertyName)
        {
            // A null or empty PropertyName by convention means all properties changed, so it
            // matches any name. e must not be null.
            return ((String.IsNullOrEmpty(e.PropertyName)) || (e.PropertyName == propertyName));
        }

        /// <summary>
        /// A helper function to reduce code when setting properties.
        /// Can be useful if there are many classes or many properties per class.
        /// </summary>
        /// <typeparam name="T">Type of the actual property.</typeparam>
        /// <param name="propSetAction">Action delegate for the actual set, taking (value, oldValue) as parameters</param>
        /// <param name="newValue">New value for the property</param>
        /// <param name="oldValue">Old value for the property</param>
        /// <param name="onChanged">Changed handler for the property</param>
        public static void SetProperty<T>(Action<T, T> propSetAction, T newValue, T oldValue, Action onChanged)
        {
            // Two nulls count as unchanged; otherwise newValue.Equals decides, so a type's Equals
            // override defines a change. The setter runs before onChanged, so the handler sees the
            // new value. onChanged must not be null when a change occurs.
            if (!((newValue == null && oldValue == null) || (newValue != null && newValue.Equals(oldValue))))
            {
                propSetAction(newValue, oldValue);
                onChanged();
            }
        }


        /// <summary>
        /// A helper procedure to reduce code when setting properties.
        /// Can be useful if there are many classes or many properties per class.
        /// </summary>
        /// <typeparam name="T">Type of the actual property.</typeparam>
        /// <param name="value">Reference to the existing value for the property</param>
        /// <param name="newValue">New value for the property</param>
        /// <param name="onChanged">Changed handler for the property</param>
        public static void SetProperty<T>(ref T value, T newValue, Action onChanged)
        {
            // Here the stored value's Equals is called, not newValue's. The field is assigned
            // before onChanged runs. Non-nullable value types never equal null, so for them only
            // Equals decides.
            if (!((newValue == null && value == null) || (value != null && value.Equals(newValue))))
            {
                value = newValue;
                onChanged();
            }
        }
        #endregion
    }

}
