/*
 * Event arguments that carry a number string and a description string, set once at construction
 * and exposed both as public fields and as getter-only properties.
 */
using System;

namespace ExtensionAPI
{
    public class FeedbackArgs : EventArgs
    {
        public string m_number;
        public string m_description;

        public FeedbackArgs(string numb, string desc)
        {
            m_number = numb;
            m_description = desc;
        }
        public string Number { get { return m_number; } }
        public string Description { get { return m_description; } }
    }
}
