/*
 * An exception type with no message or data of its own.
 */
using System.Windows.Forms;
using System;

internal sealed class ConfigurationException : Exception
{
    // Methods
    public ConfigurationException()
    {
    }
}
