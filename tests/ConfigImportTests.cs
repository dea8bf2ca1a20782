/*
 * Unit tests for three ConfigImport attributes, each built directly and called with no shared
 * state. The condition attribute is checked for how it separates null, empty and other values
 * under NotNull, HasData and None. The transform attribute is checked for applying one named rule
 * on read and another on write, or a public static method found by type and name. The file-name
 * attribute is checked for being found on a base class.
 */
using System;
using ConfigImport.Attributes;
using Xunit;
using Condition = ConfigImport.Attributes.ConfigConditionAttribute;
using Transform = ConfigImport.Attributes.ConfigValueTransformAttribute;

namespace Tests
{
    public class ConfigImportTests
    {
        [Fact]
        public void ConditionTellsEmptyStringsFromNullAndOtherValues()
        {
            // All three conditions use the Read direction and differ only in the check they run.
            var notNull = new Condition(Condition.ConfigMethod.Read, Condition.ConfigConditonMethod.NotNull);
            var hasData = new Condition(Condition.ConfigMethod.Read, Condition.ConfigConditonMethod.HasData);
            var none = new Condition(Condition.ConfigMethod.Read, Condition.ConfigConditonMethod.None);

            // An empty string passes NotNull but fails HasData, so HasData is the stricter check.
            Assert.True(notNull.Evaluate(""));
            Assert.False(hasData.Evaluate(""));
            Assert.False(notNull.Evaluate(null));
            Assert.False(hasData.Evaluate(null));
            // Zero still counts as data, so HasData does not treat numeric defaults as empty.
            Assert.True(hasData.Evaluate(0));
            Assert.True(none.Evaluate(null));
        }

        /// <summary>
        /// Found by name through nameof below, so it must stay public, static and object to object.
        /// A value that is not a string throws InvalidCastException at the cast.
        /// </summary>
        public static object Reverse(object value)
        {
            var chars = ((string)value).ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        [Fact]
        public void TransformsApplyTheNamedRuleOrAPublicStaticMethod()
        {
            // The first rule runs on read and the second on write. "hELLO" reads as "Hello" and
            // false writes as "F", while 7, not a bool, passes through unchanged.
            var named = new Transform(Transform.ConfigValueTransform.FirstUpElseDown, Transform.ConfigValueTransform.BoolToBmsString);
            Assert.Equal("Hello", named.ReadTransform("hELLO"));
            Assert.Equal("F", named.WriteTransform(false));
            Assert.Equal(7, named.WriteTransform(7));
            Assert.Equal("ABC", new Transform(Transform.ConfigValueTransform.ToUpper, Transform.ConfigValueTransform.ToLower).ReadTransform("aBc"));

            // With the last two arguments null, only reading runs Reverse, and writing returns the
            // input unchanged.
            var method = new Transform(typeof(ConfigImportTests), nameof(Reverse), null, null);
            Assert.Equal("cba", method.ReadTransform("abc"));
            Assert.Equal("abc", method.WriteTransform("abc"));
        }

        [ConfigFileName("base.dat")]
        private class BaseConfig { }

        private class DerivedConfig : BaseConfig { }

        [Fact]
        public void ConfigFileNameIsFoundThroughInheritanceOnly()
        {
            // DerivedConfig has no attribute of its own, so the match comes from BaseConfig and
            // carries its file name.
            Assert.True(ConfigFileNameAttribute.IsConfigFile(typeof(DerivedConfig), out var attribute));
            Assert.Equal("base.dat", attribute.FileName);
            // A type with no attribute anywhere in its chain gives false and sets the out value to
            // null.
            Assert.False(ConfigFileNameAttribute.IsConfigFile(typeof(ConfigImportTests), out attribute));
            Assert.Null(attribute);
        }
    }
}
