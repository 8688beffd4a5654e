using System;
using SimpleJSON;
using UnityEngine;

namespace TorroLor.GameCore.Networking
{
    /// <summary>
    /// Turns the JSON reply of a request into a T. RequestSender hands it the parsed reply; a
    /// Convert that returns false (or throws) fails the request instead of calling onConvert.
    /// </summary>
    public abstract class DataConverter<T>
    {
        /// <summary>
        /// Code of a reply that could not be read or converted.
        /// </summary>
        public const long WrongAnswerCode = -1;

        private readonly Block<T> onConvert;
        private readonly FailBlock onFail;
        private T instance;

        protected DataConverter(Block<T> onConvert, FailBlock onFail, T instance)
        {
            this.onConvert = onConvert;
            this.onFail = onFail;
            this.instance = instance;
        }

        protected abstract bool Convert(ref T instance, JSONNode data);

        /// <summary>
        /// otherFail is called only when the converter was made without its own fail callback.
        /// </summary>
        internal void Handle(JSONNode data, FailBlock otherFail)
        {
            bool converted;
            try
            {
                converted = Convert(ref instance, data);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                converted = false;
            }
            if (converted)
            {
                DelegateUtils.SafeInvoke(onConvert, instance);
            }
            else
            {
                Fail(WrongAnswerCode, "Wrong answer: " + GetType().Name, otherFail);
            }
        }

        internal void Fail(long errorCode, string message, FailBlock otherFail)
        {
            DelegateUtils.SafeInvoke(onFail ?? otherFail, errorCode, message);
        }
    }
}
