/*
 * Declares an attribute whose only data is a settable Verb string, attachable to any code element.
 */
using Microsoft.Extensions.Primitives;
using jalneLin.Filing.CommonLayer.Core.Extensions;
using System;
using System.Net.Http;
using System.Security.Cryptography;

namespace jalneLin.Filing.CommonLayer.Core
{
    public class APIVerbAttribute : Attribute {
        public string Verb { get; set; }
    }
}
