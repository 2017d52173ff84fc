using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using Stimuli;
using Xunit;

namespace Program.Tests
{
    public class StageInfoTests
    {
        // Stage outputs with a named default variable

        [Fact]
        public void AmbientNoisePowerGoesToItsDefaultVariable()
        {
            var stage = new AmbientNoiseStageInfo();
            stage.InitializeProperties();
            stage.Power = 41.5;
            var context = new GlobalRuntimeContext();

            stage.PopulateScriptContextOutputs(context);

            Assert.Equal("AmbientNoisePower", stage.PowerKey);
            Assert.Equal(41.5, context.GetExistingValue<double>("AmbientNoisePower"));
        }
    }
}
