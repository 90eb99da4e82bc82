using PodosatControls;
using Xunit;

namespace FrontEnd.Tests
{
    // PodosatControls.Tools' helpers that use no WPF type.
    public class PodosatControlsTests
    {
        // PatientEdit strips accents from the names before it checks their characters.
        [Fact]
        public void RemoveAccentsKeepsTheBaseLetters()
        {
            Assert.Equal("D'ELEONORE-FRANCOISE", Tools.RemoveAccents("D'ÉLÉONORE-FRANÇOISE"));
            Assert.Equal("hotel a Noel", Tools.RemoveAccents("hôtel à Noël"));
        }
    }
}
