/*
 * Tests the media node's core and its layer legend mapper. The first test sets the WCF prefix,
 * port and device id on a TitanMediaCore in test mode, checks that they appear in the status
 * MediaDfeHub reports, and shows that Start fails at the licence check either by throwing or by
 * returning a nonzero code with no engine. The second test maps layer effect legends through the
 * Kennel's LayerControlFunctionLegendMapper, removes mappings, and shows that MediaEngine.New
 * clears them all.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Titan;
using Weltezo.Titan.Security;
using Weltezo.TitanMedia;
using Weltezo.TitanMedia.Engine;
using Weltezo.TitanMedia.Managers;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// 023: the media node as 038 sets it up (the engine is a stand-in; its licence check finds no licence here).
    /// </summary>
    public class TitanMediaTests
    {
        [Fact]
        public void NodeStatusCarriesTheCommandLineSettingsAndStartStopsAtTheLicenceCheck()
        {
            var core = new TitanMediaCore();
            core.SetWcfUrlPrefix("2");
            core.SetWcfPortNumber(9000);
            core.SetDeviceIdOverride(42);
            core.EnterTestMode();

            var status = new MediaDfeHub(new Kennel(core)).GetStatus();
            Assert.Equal("5665:0D00002A", status.Id);
            Assert.Equal("net.tcp://localhost:9000/Titan/2/", status.EndPointAddress);

            // With true, Start throws SecurityException; with false, it returns a nonzero code and
            // leaves Engine null.
            Assert.Throws<SecurityException>(() => core.Start(null, true));
            Assert.NotEqual(0, core.Start(null, false));
            Assert.Null(core.Engine);
        }

        [Fact]
        public void LayerLegendsFollowTheEffectsFallBackToAllEffectsAndClearOnANewShow()
        {
            var kennel = new Kennel(new TitanMediaCore());
            var engine = new MediaEngine(kennel, new MediaDfeHub(kennel));
            try
            {
                var mapper = kennel.LayerControlFunctionLegendMapper;
                // The effects are mapped for layer 10 and for layer 11, which is given in the
                // extra list.
                mapper.UpdateLayerEffectControlFunctionLookups(new List<AiLayerFXInformation>
                {
                    new AiLayerFXInformation(0, "Blur", "Radius"),
                    new AiLayerFXInformation(1, "Tint", "Hue", "Saturation"),
                }, 10, new List<int> { 11 });

                Assert.Equal("Tint", mapper.GetFunctionLegendLookup(10, 0)[2].Legend);
                Assert.Equal("Hue", mapper.GetFunctionLegendLookup(11, 2)[1].Legend);
                // a parameter of an effect with none of its own falls back to the all-effects entry
                Assert.Same(mapper.GetFunctionLegendLookup(10, 0), mapper.GetFunctionLegendLookup(10, 7));

                mapper.RemoveLookupMapping(10, 0, 1);
                Assert.False(mapper.GetFunctionLegendLookup(10, 0).ContainsKey(1));
                // Passing -1 for both values drops every mapping of layer 11.
                mapper.RemoveLookupMapping(11, -1, -1);
                Assert.Null(mapper.GetFunctionLegendLookup(11, 2));

                // New starts a new show, which clears every mapping, so layer 10 gives null.
                engine.New("console");
                Assert.Null(mapper.GetFunctionLegendLookup(10, 0));
            }
            finally
            {
                engine.Dispose();
            }
        }
    }
}
