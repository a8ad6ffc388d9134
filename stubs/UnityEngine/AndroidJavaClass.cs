// Stand-in for the device's Java classes (here the native library behind com.lanrizo.slib.Bridge), not the
// device: it records every call and answers with what the host gave for the method; a method with no
// answer throws, as a missing Java method would.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class AndroidJavaClass
    {
        /// <summary>
        /// Method name to answer; a method that returns nothing needs an entry too (any value).
        /// </summary>
        public static readonly Dictionary<string, object> answers = new Dictionary<string, object>();

        /// <summary>
        /// Each call as "class.method(arguments)".
        /// </summary>
        public static readonly List<string> calls = new List<string>();

        private readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Answer(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return (T)Convert.ChangeType(Answer(methodName, args), typeof(T), CultureInfo.InvariantCulture);
        }

        private object Answer(string methodName, object[] args)
        {
            calls.Add(string.Format("{0}.{1}({2})", className, methodName, string.Join(", ", args)));
            object answer;
            if (!answers.TryGetValue(methodName, out answer))
                throw new MissingMethodException("java.lang.NoSuchMethodError: no static method " + methodName + " in " + className);
            return answer;
        }
    }
}
