/*
 * A PostSharp Laos compound aspect that, when placed on a class or a method, gives each qualifying
 * method a null-argument check. ProvideAspects receives either one MethodInfo or a Type. For a
 * Type it walks the public, non-public, instance and static methods, passing each through
 * AddAspectToMethod. That method skips names containing "get_" or "set_" and methods declared on
 * object. At run time the nested NullArgCheck runs on method entry, pairs parameters with
 * arguments, and throws ArgumentNullException naming every null parameter that is not out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PostSharp.Laos;
using PostSharp.Extensibility;
using Mivenor.Common;
using Mivenor.Extensions;

namespace Mivenor.Aspect
{
    [MulticastAttributeUsage( MulticastTargets.Class | MulticastTargets.Method )]
    public class ArgumentCheckAspect : CompoundAspect
    {
        #region Nested Classes
        [Serializable]
        public class NullArgCheck : OnMethodBoundaryAspect
        {
            public override void OnEntry( MethodExecutionEventArgs eventArgs )
            {
                object[] arguments = eventArgs.GetReadOnlyArgumentArray();
                // The cheap scan comes first, so parameter reflection runs only when some argument
                // is null. Parameterless calls and a null argument array go straight to
                // base.OnEntry.
                bool argumentNull = arguments != null && arguments.Length > 0 && arguments.Contains( null );
                if ( argumentNull )
                {
                    ParameterInfo[] parameters = eventArgs.Method.GetParameters();
                    // Pairs parameters with arguments in order, so parameter names match the
                    // argument positions. An out argument is null on entry, so it is not checked.
                    Dictionary<ParameterInfo, object> paramAndArg = parameters.Zip( arguments );
                    var nullArguments = paramAndArg.Where( p => p.Value == null && !p.Key.IsOut );
                    if ( nullArguments.Count() > 0 )
                    {
                        // A static method has no instance, so the message uses the method's
                        // reflected type. Otherwise it uses the instance's runtime type, which may
                        // be a subclass of the declaring type.
                        Type type = eventArgs.Instance == null ? eventArgs.Method.ReflectedType : eventArgs.Instance.GetType();
                        string argList = DelimitedBuilder.Construct( nullArguments.Select( p => p.Key.Name ), "," );
                        // For example, with null arguments for a and c on method Save of type
                        // N.Repo, argList fills {0} and the message ends with "for method
                        // N.Repo.Save".
                        throw new ArgumentNullException( string.Format( "Parameter(s) {0} cannot be null for method {1}.{2}", argList, type.FullName, eventArgs.Method.Name ) );
                    }
                }

                base.OnEntry( eventArgs );
            }
        }
        #endregion

        public override void ProvideAspects( object element, LaosReflectionAspectCollection collection )
        {
            // A MethodInfo means the aspect sits on a single method. Anything else is treated as a
            // Type by the else branch.
            if ( element is MethodInfo )
            {
                var method = element as MethodInfo;
                AddAspectToMethod( method.DeclaringType, method, collection );
            }
            else
            {
                var targetType = element as Type;
                // Without DeclaredOnly these flags also return inherited public and protected
                // members, including those declared on object, which AddAspectToMethod then
                // filters out. Private methods of base types are not returned.
                targetType.GetMethods( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static ).ToList().ForEach( method =>
                {
                    AddAspectToMethod( targetType, method, collection );
                } );
            }
        }

        #region Private Methods
        private void AddAspectToMethod( Type targetType, MethodInfo method, LaosReflectionAspectCollection collection )
        {
            // Each qualifying method gets its own NullArgCheck instance.
            var aspect = new NullArgCheck();
            // The test is Contains, not StartsWith, so any method whose name holds those
            // substrings anywhere is skipped along with property accessors. Overrides of object
            // members declared on the target type pass, because their DeclaringType is not object.
            if ( !method.Name.Contains( "get_" ) && !method.Name.Contains( "set_" ) && !method.DeclaringType.Equals( typeof( object ) ) )
            {
                // Writes one console line per woven method while aspects are being provided.
                Console.WriteLine( "Applying Null Argument Check aspect to method {0} on type {1}", method.Name, targetType.FullName );
                collection.AddAspect( method, aspect );
            }
        }
        #endregion
    }
}
