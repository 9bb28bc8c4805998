/*
 * A serializable pair of a category name and an enabled flag, with a parameterless constructor
 * alongside the two-argument one.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.Application
{
    [Serializable]
    public class CategorySetting
    {
        public bool Enabled { get; set; }

        public string Name { get; set; }

        public CategorySetting()
        {
        }

        public CategorySetting(string name, bool enabled)
        {
            Name = name;
            Enabled = enabled;
        }
    }
}
