/*
 * Checks that switching LocalizationManager.Instance between English, Portuguese and Spanish
 * changes DashTitle and raises PropertyChanged.
 */
using System.Collections.Generic;
using DalsaNex.Services;
using Xunit;

namespace DalsaNex.Tests
{
    public class LocalizationManagerTests
    {
        [Fact]
        public void CurrentLanguage_SwitchesLabelsAndNotifies()
        {
            var l = LocalizationManager.Instance;
            var previous = l.CurrentLanguage;
            var notified = new List<string?>();
            l.PropertyChanged += (s, e) => notified.Add(e.PropertyName);
            // Exactly one notification is expected per switch, three in all. The finally block
            // puts the language back because the shared singleton outlives this test.
            try
            {
                l.CurrentLanguage = "English";
                Assert.Equal("My Devices", l.DashTitle);
                l.CurrentLanguage = "Português";
                Assert.Equal("Meus Dispositivos", l.DashTitle);
                l.CurrentLanguage = "Español";
                Assert.Equal("Mis Dispositivos", l.DashTitle);
                Assert.Equal(3, notified.Count);
            }
            finally
            {
                l.CurrentLanguage = previous;
            }
        }
    }
}
