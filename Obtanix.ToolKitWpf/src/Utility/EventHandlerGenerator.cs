/*
 * Builds a delegate at run time for any void event handler type. The delegate packs the event's
 * arguments into an object array and passes them, with a bound target object, to a given method.
 * The dynamic method's first parameter is the target, which CreateDelegate closes over, so callers
 * see only the event's own parameters.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Obtanix.ToolKitWpf.Utility
{
    public static class EventHandlerGenerator
    {
        public static Delegate CreateDelegate(Type eventHandlerType, MethodInfo methodToInvoke, object methodInvoker)
        {
            var eventHandlerInvokeMethod = eventHandlerType.GetMethod("Invoke");
            if (eventHandlerInvokeMethod.ReturnParameter.ParameterType != typeof(void))
                throw new ApplicationException("Delegate has a return type. This only supprts event handlers that are void");

            var eventHandlerParams = eventHandlerInvokeMethod.GetParameters();
            // For EventHandler(object, EventArgs) this gives the types [target type, object,
            // EventArgs].
            Type[] dmParams = new Type[eventHandlerParams.Length + 1];
            dmParams[0] = methodInvoker.GetType();
            for (int i = 0; i < eventHandlerParams.Length; i++)
            {
                dmParams[i + 1] = eventHandlerParams[i].ParameterType;
            }

            var dyn = new DynamicMethod("", null, dmParams, typeof(EventHandlerGenerator));
            ILGenerator il = dyn.GetILGenerator();
            var argsArray = il.DeclareLocal(typeof(object[]));
            // The array has one slot per dynamic-method parameter. Slot 0 stays null and slots
            // 1..n take the event arguments, so array index i matches Ldarg i.
            il.Emit(OpCodes.Ldc_I4, eventHandlerParams.Length + 1);
            il.Emit(OpCodes.Newarr, typeof(Object));
            il.Emit(OpCodes.Stloc, argsArray);
            for (var i = 1; i < eventHandlerParams.Length + 1; i++)
            {
                il.Emit(OpCodes.Ldloc, argsArray);
                il.Emit(OpCodes.Ldc_I4, i);
                il.Emit(OpCodes.Ldarg, i);
                // Value-type arguments must be boxed before they are stored into an object array.
                if (dmParams[i].IsValueType)
                    il.Emit(OpCodes.Box, dmParams[i]);
                il.Emit(OpCodes.Stelem_Ref);
            }

            il.Emit(OpCodes.Ldloc, argsArray);
            il.Emit(OpCodes.Ldarg_0);
            // methodToInvoke is called with the array followed by the target. Its result is then
            // popped, so it is expected to return a value.
            il.EmitCall(OpCodes.Call, methodToInvoke, null);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);

            return dyn.CreateDelegate(eventHandlerType, methodInvoker);
        }
    }
}
