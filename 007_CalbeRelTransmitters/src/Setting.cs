/*
 * A string key/value pair; both fields start as empty strings unless the constructor sets them.
 */
using System;

namespace CalbeRel.Transmitters
{
    public class Setting
    {
        public String key = "";
        public String value = "";

        public Setting()
        {
        }

        public Setting(String k, String v)
        {
            key = k;
            value = v;
        }
    }
}
