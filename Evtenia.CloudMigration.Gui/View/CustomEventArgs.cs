/*
 * Carries one value of any type with an event; the value is set only in the constructor.
 */
using System;

namespace Evtenia.CloudMigration.Gui.View
{
    public class CustomEventArgs<T> : EventArgs
    {
        public CustomEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
