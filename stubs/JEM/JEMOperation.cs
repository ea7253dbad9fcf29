// Stand-in for JEM's JEMOperation (JEM.Unity): runs a coroutine and hands its exception to a callback.
using System;
using System.Collections;
using System.Collections.Generic;

namespace JEM.Unity
{
    public static class JEMOperation
    {
        /// <summary>
        /// Steps the routine (and the routines it yields) and passes on what they wait for; an exception
        /// thrown by any of them ends the whole run and goes to onException.
        /// </summary>
        public static IEnumerator WaitForCoroutineCatchException(IEnumerator routine, Action<Exception> onException)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                object current;
                try
                {
                    if (!stack.Peek().MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    current = stack.Peek().Current;
                }
                catch (Exception exception)
                {
                    onException?.Invoke(exception);
                    yield break;
                }

                if (current is IEnumerator nested)
                    stack.Push(nested);
                else
                    yield return current;
            }
        }
    }
}
