// Stand-in for an outside typed hub proxy library over Microsoft.AspNet.SignalR.Client (the real
// SignalR client package is used as it is); not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR.Client
{
    /// <summary>
    /// Translates typed calls to and from the untyped proxy, by method name.
    /// </summary>
    internal class TypedHubProxy<THub, TClient> : IHubProxy<THub, TClient>
    {
        private readonly IHubProxy _hubProxy;

        public TypedHubProxy(IHubProxy hubProxy)
        {
            _hubProxy = hubProxy;
        }

        public Task<TResult> CallAsync<TResult>(Expression<Func<THub, Task<TResult>>> call)
        {
            var method = GetMethodCall(call);
            return _hubProxy.Invoke<TResult>(method.Method.Name, EvaluateArguments(method));
        }

        public Task CallAsync(Expression<Func<THub, Task>> call)
        {
            var method = GetMethodCall(call);
            return _hubProxy.Invoke(method.Method.Name, EvaluateArguments(method));
        }

        /// <summary>
        /// Methods of interfaces that TClient extends are subscribed too.
        /// </summary>
        public IDisposable SubscribeOn(TClient client)
        {
            var unsubscribes = new List<Action>();
            foreach (var method in typeof(TClient).GetInterfaces().Prepend(typeof(TClient)).SelectMany(t => t.GetMethods()))
            {
                var subscription = _hubProxy.Subscribe(method.Name);
                Action<IList<JToken>> received = args => method.Invoke(client, ConvertArguments(method, args));
                subscription.Received += received;
                unsubscribes.Add(() => subscription.Received -= received);
            }

            return new Unsubscriber(unsubscribes);
        }

        private static MethodCallExpression GetMethodCall(LambdaExpression call)
        {
            return call.Body as MethodCallExpression
                ?? throw new ArgumentException("The expression must be a call of a hub method.", nameof(call));
        }

        private static object[] EvaluateArguments(MethodCallExpression method)
        {
            return method.Arguments
                .Select(a => Expression.Lambda<Func<object>>(Expression.Convert(a, typeof(object))).Compile()())
                .ToArray();
        }

        /// <summary>
        /// A parameter of type object gets the JToken itself (a JObject for an object); others get
        /// the token converted with the connection's serializer.
        /// </summary>
        private object[] ConvertArguments(MethodInfo method, IList<JToken> args)
        {
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (var i = 0; i < parameters.Length && i < args.Count; i++)
            {
                var type = parameters[i].ParameterType;
                values[i] = type == typeof(object) ? args[i] : args[i].ToObject(type, _hubProxy.JsonSerializer);
            }

            return values;
        }

        private sealed class Unsubscriber : IDisposable
        {
            private List<Action> _unsubscribes;

            public Unsubscriber(List<Action> unsubscribes)
            {
                _unsubscribes = unsubscribes;
            }

            public void Dispose()
            {
                _unsubscribes?.ForEach(unsubscribe => unsubscribe());
                _unsubscribes = null;
            }
        }
    }
}
