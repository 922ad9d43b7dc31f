/*
 * A FormatException whose Trouble field holds the connection error object it describes.
 */
using System;

namespace Alnotor.Infrastructure
{
    public class MSConnectionExcetion : FormatException
    {
        public MSConnectionError Trouble;
        public MSConnectionExcetion(string message) : base(message) { }
    }
}
