/*
 * Builds interface fakes from a remoting proxy: Of maps member names to results, and Invoke
 * answers every call made through the returned transparent proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Evtenia.CloudMigration.Tests
{
    /// <summary>
    /// Interface fake: the named members return the given values, all others their type's default.
    /// </summary>
    internal class Fake<T> : RealProxy
    {
        private readonly Dictionary<string, object> results;

        private Fake(Dictionary<string, object> results) : base(typeof(T)) => this.results = results;

        public static T Of(params (string Member, object Result)[] results) =>
            (T)new Fake<T>(results.ToDictionary(r => r.Member, r => r.Result)).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Type type = ((MethodInfo)call.MethodBase).ReturnType;
            // Matches by method name only, so property getters use names such as get_ComputerName
            // and overloads share one result; other value types get their default, and void and
            // reference types get null.
            object result = this.results.TryGetValue(call.MethodName, out object value) ? value
                : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
