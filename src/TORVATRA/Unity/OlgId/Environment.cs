/*
 * Short environment codes; Client.Initialize falls back to Production when none is set.
 */
using System;

namespace TORVATRA.Unity.OlgId
{
    static class Environment
    {
        public static readonly string Production = "prod";
        public static readonly string Staging = "stg";
        public static readonly string Develop = "dev";
    }
}
