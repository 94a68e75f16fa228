using System;

namespace UtilsStandard
{
    /// <summary>
    /// Static helper class for faster access, modification and use of 
    /// variables that have to be shared, e.g. by synchronous and
    /// asynchronous usage of threads.
    /// </summary>
    public static class AsyncHelper
	{
        /// <summary>
        /// This can be used for fast and synchronous set of a variable
        /// between several threads. This is mainly intended to be used
        /// for variables, that may be a problem for sharing between
        /// threads. It is also a handy tool for performance critical
        /// applications, as the get and set operation is performed directly
        /// on the address of input variable as a reference. This allows to
        /// work on the passed variable directly without any object creation
        /// or destruction when computing.
        /// </summary>
        /// <typeparam name="T">Datatype of the variable to set.</typeparam>
        /// <param name="variable">Reference to the variable, thats shall be set.</param>
        /// <param name="syncObj">Object for locking, as defined in the calling class.</param>
        /// <param name="valToSet">Value, that shall be assigned to the variable.</param>
        public static void SetVariable<T>(ref T variable, object syncObj, T valToSet)
        {
            // A null syncObj makes lock throw ArgumentNullException. The write is ordered only
            // against code that locks the same syncObj, so every reader and writer of the variable
            // must share that object.
            lock (syncObj)
            {
                variable = valToSet;
            }
        }


        /// <summary>
        /// This can be used for synchronous return of a variable value
        /// between several threads. This is mainly intended to be used
        /// for variables, that may be a problem for sharing between
        /// threads.
        /// </summary>
        /// <typeparam name="T">Datatype of the variable of interest.</typeparam>
        /// <param name="variable">Reference to the variable, whose value shall be returned.</param>
        /// <param name="syncObj">Object for locking, as defined in the calling class.</param>
        /// <returns>The value of the passed variable.</returns>
        public static T GetVariable<T>(ref T variable, object syncObj)
        {
            // The variable is read inside the lock; as in SetVariable, a null syncObj makes the
            // lock throw.
            lock (syncObj)
            {
                return variable;
            }
        }
    }
}
