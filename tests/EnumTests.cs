/*
 * Checks that EnumToCollectionExtension, given PIIType and a null service provider, yields 22
 * description texts with the expected first, second and last entries. It also checks that
 * EnumEx.GetValueFromDescription maps a description back to its value and throws ArgumentException
 * for text no member carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PIIVaultMelletraPlugin;
using PIIVaultMelletraPlugin.Helpers;
using Xunit;

namespace Tests
{
    public class EnumTests
    {
        [Fact]
        public void PiiTypeDescriptionsListInOrderAndMapBack()
        {
            var descriptions = ((IEnumerable<string>)new EnumToCollectionExtension { EnumType = typeof(PIIType) }.ProvideValue(null)).ToList();

            Assert.Equal(22, descriptions.Count);
            Assert.Equal("Non-PII Data Field", descriptions[0]);
            Assert.Equal("Unique Key to Individual", descriptions[1]);
            Assert.Equal("Additional Key Value", descriptions[21]);
            Assert.Equal(PIIType.DOB, EnumEx.GetValueFromDescription<PIIType>("Date of Birth"));
            Assert.Throws<ArgumentException>(() => EnumEx.GetValueFromDescription<PIIType>("Shoe Size"));
        }
    }
}
