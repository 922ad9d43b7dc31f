/*
 * Wraps an interop object so the host can reach it. The constructor builds the object through
 * CreateInteropObject. Init stores the host's connection as the event sink and runs InitImpl, and
 * Done runs DoneImpl and then DisposeImpl. Every IReflect member answers for the runtime type of
 * Object, and InvokeMember calls into Object itself, so the host's late-bound calls land on that
 * object. Failures of creation and of calls are logged and also handed to
 * AlnotorInteropStatics.Instance when it is set.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using _1C;
using Alnotor;

namespace AddIn
{
    /// <summary>
    /// Settings and error hand-off shared by every interop object of the add-in.
    /// </summary>
    public abstract class AlnotorInteropStatics
    {
        /// <summary>
        /// Must already be set when an add-in object is constructed, or a creation failure is only
        /// logged.
        /// </summary>
        public static AlnotorInteropStatics Instance { get; set; }

        public abstract bool DetailedLog { get; }

        /// <summary>
        /// Receives the exceptions of creating and calling the interop object.
        /// </summary>
        public abstract void SetStaticException(Exception ex);
    }

    /// <summary>
    /// Base of an add-in object that the host creates by ProgId: the host starts and ends it through
    /// IInitDone, and its late-bound calls (IReflect) reach the interop object Object.
    /// </summary>
    [ComVisible(true)]
    public abstract class AlnotorInterop : IInitDone, IReflect
    {
        protected AlnotorInterop()
        {
            // A failure here does not stop construction: Object stays null, and every later lookup
            // and call then runs against typeof(object).
            try
            {
                Object = CreateInteropObject();
            }
            catch (Exception ex)
            {
                Report(": the interop object could not be created", ex);
            }
        }

        /// <summary>
        /// Logs the exception and hands it to AlnotorInteropStatics.
        /// </summary>
        private void Report(string text, Exception ex)
        {
            Log.Write(GetType().Name + text, ex);
            if (AlnotorInteropStatics.Instance != null)
                AlnotorInteropStatics.Instance.SetStaticException(ex);
        }

        /// <summary>
        /// The interop object; null when it could not be created.
        /// </summary>
        public object Object { get; private set; }

        protected abstract object CreateInteropObject();

        protected abstract void InitImpl();

        protected abstract void DoneImpl();

        protected abstract void DisposeImpl();

        public void Init(object connection)
        {
            Log.Write(GetType().Name + " Init");
            // A connection that does not implement IAsyncEvent leaves Application.AsyncEvent null
            // instead of throwing.
            Application.AsyncEvent = connection as IAsyncEvent;
            InitImpl();
        }

        public void Done()
        {
            Log.Write(GetType().Name + " Done");
            // DoneImpl runs before DisposeImpl, and an exception from DoneImpl propagates and
            // skips DisposeImpl.
            DoneImpl();
            DisposeImpl();
        }

        /// <summary>
        /// info[0]: the version of the add-in technology, 2000.
        /// </summary>
        public void GetInfo(ref object[] info)
        {
            // Only the first slot is written, so the array the host passes must hold at least one
            // element.
            info[0] = 2000;
        }

        private Type ObjectType
        {
            // With no interop object, reflection runs against System.Object, so lookups find only
            // its members instead of throwing a NullReferenceException.
            get { return Object != null ? Object.GetType() : typeof(object); }
        }

        public object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args,
            ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters)
        {
            try
            {
                // The target argument from the host is ignored, and Object is always the instance
                // invoked.
                return ObjectType.InvokeMember(name, invokeAttr, binder, Object, args, modifiers, culture, namedParameters);
            }
            catch (Exception ex)
            {
                // Reflection wraps an exception thrown by the called member in
                // TargetInvocationException. Unwrapping it means the log and the host get the
                // member's own exception, such as an IOException, rather than the wrapper.
                Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Report("." + name, cause);
                // The unwrapped exception, not the TargetInvocationException, is what the host
                // receives as the call's error.
                throw cause;
            }
        }

        public Type UnderlyingSystemType
        {
            // This and the lookups below answer for the interop object's type, not for this
            // wrapper's.
            get { return ObjectType; }
        }

        /// <summary>
        /// Each lookup delegates unchanged to ObjectType. When Object is null they see
        /// System.Object, so interop member names give null or empty arrays.
        /// </summary>
        public FieldInfo GetField(string name, BindingFlags bindingAttr)
        {
            return ObjectType.GetField(name, bindingAttr);
        }

        public FieldInfo[] GetFields(BindingFlags bindingAttr)
        {
            return ObjectType.GetFields(bindingAttr);
        }

        public MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
        {
            return ObjectType.GetMember(name, bindingAttr);
        }

        public MemberInfo[] GetMembers(BindingFlags bindingAttr)
        {
            return ObjectType.GetMembers(bindingAttr);
        }

        public MethodInfo GetMethod(string name, BindingFlags bindingAttr)
        {
            return ObjectType.GetMethod(name, bindingAttr);
        }

        public MethodInfo GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            return ObjectType.GetMethod(name, bindingAttr, binder, types, modifiers);
        }

        public MethodInfo[] GetMethods(BindingFlags bindingAttr)
        {
            return ObjectType.GetMethods(bindingAttr);
        }

        public PropertyInfo[] GetProperties(BindingFlags bindingAttr)
        {
            return ObjectType.GetProperties(bindingAttr);
        }

        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr)
        {
            return ObjectType.GetProperty(name, bindingAttr);
        }

        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            return ObjectType.GetProperty(name, bindingAttr, binder, returnType, types, modifiers);
        }
    }
}
