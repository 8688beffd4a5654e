/*
 * Shape of the time server's JSON reply as read by JsonUtility, whose field names must match the
 * JSON keys. time stays a string so the exact text can be hashed in the signature check.
 * IsTimeValid confirms it parses as a long, and Time parses it, so Time should only be read after
 * that check.
 */
using System;
using UnityEngine;

namespace TorroLor.Chronometer
{
    [Serializable]
    internal class ServerAnswer
    {
        [SerializeField] internal string action;
        [SerializeField] internal int error_code;
        [SerializeField] internal Response response;

        [Serializable]
        internal class Response
        {
            [SerializeField] internal string time;
            [SerializeField] internal string out_key;

            internal bool IsTimeValid
            {
                get
                {
                    if (string.IsNullOrEmpty(time))
                    {
                        return false;
                    }

                    return long.TryParse(time, out var number);
                }
            }

            internal long Time => long.Parse(time);
        }
    }
}
