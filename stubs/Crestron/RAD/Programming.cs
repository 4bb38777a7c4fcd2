// Stand-in for Crestron's certified-driver framework (programming attributes): marks a driver's
// programmable events and operations, their parameters, and the method saying whether each is offered.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    public enum OperationType { Get }

    public class IsSupportedAttribute : Attribute
    {
        public IsSupportedAttribute(string className, string methodName, OperationType type) { MethodName = methodName; }
        public string MethodName { get; private set; }
    }

    public class ProgrammableEventAttribute : Attribute
    {
        public ProgrammableEventAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class ProgrammableOperationAttribute : Attribute
    {
        public ProgrammableOperationAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class AvailableValuesAttribute : Attribute
    {
        public AvailableValuesAttribute(params string[] values) { Values = values; }
        public string[] Values { get; private set; }
    }

    public class MinAttribute : Attribute
    {
        public MinAttribute(int value) { Value = value; }
        public int Value { get; private set; }
    }

    public class MaxAttribute : Attribute
    {
        public MaxAttribute(int value) { Value = value; }
        public int Value { get; private set; }
    }

    public class DefaultAttribute : Attribute
    {
        public DefaultAttribute(int value) { Value = value; }
        public int Value { get; private set; }
    }

    public class DisplayAttribute : Attribute
    {
        public DisplayAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}
