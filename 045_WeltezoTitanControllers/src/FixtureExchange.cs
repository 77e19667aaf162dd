/*
 * Wraps one fixture exchange and turns mapping requests into lists of user-mapping edits, which
 * are sent through the fixture controller's Titan fixtures together with a session token and the
 * exchange's name information. Each edit call replaces the held exchange with the one the call
 * returns, so lookups made afterwards see the new mappings. The lookup methods search the held
 * exchange's mapped controls by source and destination control ids. SetFixtureController must be
 * called before any edit method, because each edit reads Fixtures. Methods that make a function
 * mapping first add breaks for the existing mappings of that source function, and the breaks go in
 * the same batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Encapsulation of an AcwFixtureExchangeInformation object, with associated mapping edit functions.
    /// </summary>
    internal class FixtureExchange
    {
        /// <summary>
        /// The setter swaps the whole wrapped object, and every edit method assigns the result of
        /// SetFixtureExchangeMapping here. Code holding this FixtureExchange instance therefore
        /// sees the updated data.
        /// </summary>
        public AcwFixtureExchangeInformation Exchange
        {
            get
            {
                return exchange;
            }
            set
            {
                exchange = value;
            }
        }
        
        /// <summary>
        /// This reads through Exchange, so it fails if no exchange has been set. Every edit request
        /// passes this value to identify the exchange being changed.
        /// </summary>
        public AcwExchangeNameInformation NameInformation
        {
            get
            {
                return Exchange.NameInformation;
            }
        }

        private AcwFixtureExchangeInformation exchange;

        /// <summary>
        /// This supplies TitanFixtures and Session to every edit method. It stays null until
        /// SetFixtureController is called.
        /// </summary>
        private FixtureController Fixtures;

        public FixtureExchange()
            : base()
        {
        }

        public void SetFixtureController(FixtureController fixController)
        {
            Fixtures = fixController;
        }

        /// <summary>
        /// The list is new, so callers can add or remove entries without changing
        /// Exchange.MappedControls, but the entries themselves are the same objects.
        /// </summary>
        public List<AcwExchangeMappedControlBase> GetMappedControls()
        {
            List<AcwExchangeMappedControlBase> result = new List<AcwExchangeMappedControlBase>();

            result.AddRange(Exchange.MappedControls);

            return result;
        }

        /// <summary>
        /// A single-control entry matches when its Source.Id equals sourceControlId and
        /// HasDestinationControl(destControlId) is true. A multi-source entry matches when
        /// destControlId is among its Destinations and sourceControlId is among its Sources. No
        /// other subclass is ever returned. For example, with source 3 and destination 7, both a
        /// single control sourced from 3 and mapped to 7 and a multi-source control with sources
        /// {3, 5} and destination {7} are returned. The result is empty when nothing matches.
        /// </summary>
        public List<AcwExchangeMappedControlBase> GetMappedControl(int sourceControlId, int destControlId)
        {
            List<AcwExchangeMappedControlBase> results = new List<AcwExchangeMappedControlBase>();
            foreach (AcwExchangeMappedControlBase mappedControl in Exchange.MappedControls)
            {
                if (mappedControl is AcwExchangeSingleControl)
                {
                    AcwExchangeSingleControl singleControl = mappedControl as AcwExchangeSingleControl;
                    if (singleControl.Source.Id == sourceControlId)
                    {
                        if (singleControl.HasDestinationControl(destControlId))
                        {
                            results.Add(mappedControl);
                        }
                    }
                }
                else if (mappedControl is AcwExchangeMultiSourceControl)
                {
                    AcwExchangeMultiSourceControl multiSourceControl = mappedControl as AcwExchangeMultiSourceControl;
                    List<AcwExchangeControlData> dests = multiSourceControl.Destinations;
                    if (dests.Any(c => c.Id == destControlId))
                    {
                        List<AcwExchangeControlData> sources = multiSourceControl.Sources;
                        if (sources.Any(s => s.Id == sourceControlId))
                        {
                            results.Add(mappedControl);
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// The source flag chooses which side is tested. True keeps entries where
        /// HasSourceControl(controlId) holds, and false keeps entries where
        /// HasDestinationControl(controlId) holds.
        /// </summary>
        public List<AcwExchangeMappedControlBase> GetMappedControl(int controlId, bool source)
        {
            return Exchange.MappedControls.Where((c) => { return source ? c.HasSourceControl(controlId) : c.HasDestinationControl(controlId); }).ToList();
        }

        public IEnumerable<FixtureControlFunctionInformation> GetAllControlFunctions(int controlId, bool source, int selectedSourceControl)
        {
            // The source flag selects which of the exchange's two control collections is indexed
            // by controlId.
            AcwExchangeControlInformation controlInformation = source ? exchange.SourceFixtureControls[controlId] : exchange.DestinationFixtureControls[controlId];

            // A placeholder with Id -1 and the control's own name is put first, so a list built
            // from this result starts with a "no function" choice ahead of the real functions.
            FixtureControlFunctionInformation noFunc = new FixtureControlFunctionInformation() { Id = -1, Name = controlInformation.Name };

            return noFunc.ToEnumerable().Concat(controlInformation.Functions);
        }



        /// <summary>
        /// This sends one ControlMake edit, and nothing existing is broken first. The trailing
        /// false is passed unchanged to SetFixtureExchangeMapping, as in every edit call in this
        /// class.
        /// </summary>
        public void CreateControlMapping(int sourceControlId, int destControlId)
        {
            List<AcwUserMappingBase> edits = new List<AcwUserMappingBase>();

            edits.Add(new AcwUserMappingControlEdit(AcwUserMappingEditType.ControlMake, sourceControlId, destControlId));

            Exchange = Fixtures.TitanFixtures.SetFixtureExchangeMapping(Fixtures.Session.CreateToken("Add Function Mapping"), 
                Exchange.NameInformation, edits, false);
        }

        private AcwUnmappedFunctionMapping CreateUnmappedFunction(FixtureControlFunctionInformation func, bool source)
        {
            AcwUnmappedFunctionMapping unmapped = new AcwUnmappedFunctionMapping();

            if (source)
            {
                unmapped.SourceControl = func.ControlId;
                unmapped.SourceFunction = func.Id;
            }
            else
            {
                unmapped.DestControl = func.ControlId;
                unmapped.DestFunction = func.Id;
            }

            unmapped.ConditionName = func.ConditionName;
            unmapped.Invert = func.Invert;
            unmapped.MappingType = AcwExchangeMappingType.NoMappingType;
            unmapped.Name = func.Name;
            unmapped.RangeMax = func.MaxValue;
            unmapped.RangeMin = func.MinValue;

            return unmapped;
        }

        /// <summary>
        /// This overload maps fixed source values onto a destination function. Unlike the id-based
        /// overload, it does not break existing mappings first.
        /// </summary>
        public void SetFunctionMapped(AcwExchangeMultiControlLevelKey sourceValues, int destControlId, int destFuncId)
        {
            List<AcwUserMappingBase> functionEdit = new List<AcwUserMappingBase>();

            functionEdit.Add(new AcwUserMappingFixedPointEdit(AcwUserMappingEditType.FunctionMakeFixedPoint, sourceValues, destControlId, destFuncId));

            Exchange = Fixtures.TitanFixtures.SetFixtureExchangeMapping(Fixtures.Session.CreateToken("Add Function Mapping"),
                Exchange.NameInformation, functionEdit, false);
        }

        public void SetFunctionMapped(int sourceControlId, int destControlId, int sourceFuncId, int destFuncId)
        {
            List<AcwUserMappingBase> edits = new List<AcwUserMappingBase>();

            // The breaks are added to the list before the FunctionMake edit. The old mappings from
            // this source function are then removed in the same request that creates the new one.
            BreakExistingFunctionMappings(sourceControlId, sourceFuncId, edits);

            edits.Add(new AcwUserMappingFunctionEdit(AcwUserMappingEditType.FunctionMake, sourceControlId, destControlId, sourceFuncId, destFuncId));

            Exchange = Fixtures.TitanFixtures.SetFixtureExchangeMapping(Fixtures.Session.CreateToken("Add Function Mapping"),
                Exchange.NameInformation, edits, false);
        }

        /// <summary>
        /// For every mapped control that uses sourceControlId as a source, each mapping returned by
        /// HasSourceFunction(sourceFuncId) is appended as a FunctionBreak carrying that mapping's
        /// own four ids. For example, source control 3 function 12 mapped to destination 7/4 and to
        /// destination 9/2 yields two break edits. With no existing mappings, nothing is appended.
        /// </summary>
        private void BreakExistingFunctionMappings(int sourceControlId, int sourceFuncId, List<AcwUserMappingBase> edits)
        {
            List<AcwExchangeMappedControlBase> mappedControl = GetMappedControl(sourceControlId, true);
            foreach (AcwExchangeMappedControlBase control in mappedControl)
            {
                foreach (AcwFunctionMappingBase func in control.HasSourceFunction(sourceFuncId))
                {
                    edits.Add(new AcwUserMappingFunctionEdit(AcwUserMappingEditType.FunctionBreak, func.SourceControl, func.DestControl, func.SourceFunction, func.DestFunction));
                }
            }
        }

        /// <summary>
        /// Maps a destination function from several source functions: the given one and the linked
        /// ones (source control to function). Existing mappings from the source function are broken
        /// in the same edit batch.
        /// </summary>
        public void SetMultiSourceFunctionMapped(int sourceControlId, int sourceFuncId, int destControlId, int destFuncId, Dictionary<int, int> linkedSources, int bestMatchControl)
        {
            List<AcwUserMappingBase> edits = new List<AcwUserMappingBase>();
            BreakExistingFunctionMappings(sourceControlId, sourceFuncId, edits);
            // linkedSources is passed to the edit as given, keyed by source control with the
            // function as the value.
            edits.Add(new AcwUserMappingMultiSourceFunctionEdit(AcwUserMappingEditType.FunctionMakeMultiSource, sourceControlId, destControlId, sourceFuncId, destFuncId, linkedSources));
            Exchange = Fixtures.TitanFixtures.SetFixtureExchangeMapping(Fixtures.Session.CreateToken("Add Function Mapping"),
                Exchange.NameInformation, edits, false);
        }

        /// <summary>
        /// This breaks exactly one function mapping, identified by all four ids, in a single-edit
        /// request.
        /// </summary>
        public void SetFunctionUnmapped(int srcControl, int destControl, int srcFunction, int destFunction)
        {
            Exchange = Fixtures.TitanFixtures.SetFixtureExchangeMapping(Fixtures.Session.CreateToken("Break Function Mapping"), Exchange.NameInformation,
                new List<AcwUserMappingBase>() { new AcwUserMappingFunctionEdit(AcwUserMappingEditType.FunctionBreak, srcControl, destControl, srcFunction, destFunction) }, false);
        }

        /// <summary>
        /// This works like SetFunctionUnmapped but uses the multi-source edit type, so the linked
        /// source functions travel with the break.
        /// </summary>
        public void SetMultiSourceFunctionUnmapped(int srcControl, int destControl, int srcFunction, int destFunction, Dictionary<int, int> linkedFunctions)
        {
            Exchange = Fixtures.TitanFixtures.SetFixtureExchangeMapping(Fixtures.Session.CreateToken("Break Function Mapping"), Exchange.NameInformation,
                new List<AcwUserMappingBase>() { new AcwUserMappingMultiSourceFunctionEdit(AcwUserMappingEditType.FunctionBreak, srcControl, destControl, srcFunction, destFunction, linkedFunctions) }, false);
        }

        /// <summary>
        /// Each tuple becomes a ControlBreak, with Item1 as the source control and Item2 as the
        /// destination control. All of them are sent in one request, so an empty sequence sends an
        /// empty edit list.
        /// </summary>
        public void SetControlsUnmapped(IEnumerable<Tuple<int, int>> controls)
        {
            Exchange = Fixtures.TitanFixtures.SetFixtureExchangeMapping(Fixtures.Session.CreateToken("Break Control Mapping"), Exchange.NameInformation,
                new List<AcwUserMappingBase>(controls.Select((pair) => new AcwUserMappingControlEdit(AcwUserMappingEditType.ControlBreak, pair.Item1, pair.Item2))), false);
        }

        public void SetRGBFunctionUnmapped(int srcControl, int destControl, int srcFunction, int destFunction, 
            AcwExchangeMultiControlLevelKey sourceValues)
        {
            AcwExchangeMappedControlBase exchange = GetMappedControl(srcControl, destControl).FirstOrDefault();

            foreach (AcwFunctionMappingBase map in exchange.MappedFunctions)
            {
                
            }
        }

        public void SetRange(int srcControlId, int destControlId, int srcFunctionId, int destFunctionId, float newRangeMin, float newRangeMax)
        {
            AcwExchangeMappedControlBase mappedControl = GetMappedControl(srcControlId, destControlId).FirstOrDefault();
            // The function mapping is chosen by both the source and the destination function id,
            // and the first match is used.
            AcwFunctionMappingBase func = mappedControl.MappedFunctions.FirstOrDefault(f => f.SourceFunction == srcFunctionId && f.DestFunction == destFunctionId);

            if (func == null)
            {
                throw new Exception("Unable to edit range, could not find mapped function");
            }

            // The new values are written into the mapping object held by the current Exchange and
            // are also sent as an edit. The returned exchange then replaces that object.
            if (func is AcwFunctionMapping)
            {
                AcwFunctionMapping normalFunction = func as AcwFunctionMapping;
                normalFunction.DestRangeMin = newRangeMin;
                normalFunction.DestRangeMax = newRangeMax;

                AcwUserMappingRangeEdit rangeEdit = new AcwUserMappingRangeEdit(AcwUserMappingEditType.RangeEditDest, 
                    srcControlId, destControlId, srcFunctionId, destFunctionId, newRangeMin, newRangeMax);
                
                Exchange = Fixtures.TitanFixtures.SetFixtureExchangeMapping(Fixtures.Session.CreateToken("Edit Range"),
                     Exchange.NameInformation, new List<AcwUserMappingBase>() { rangeEdit }, false);
            }
            else if (func is AcwSpecificRangeFunctionMapping)
            {
                // A specific-range mapping holds a single destination value, so only newRangeMin
                // is written and sent. If the mapping is neither of these two types, no edit is
                // sent and no exception is thrown.
                AcwSpecificRangeFunctionMapping fixedFunction = func as AcwSpecificRangeFunctionMapping;
                fixedFunction.DestRange = newRangeMin;

                AcwUserMappingFixedRangeEdit srcEdit = new AcwUserMappingFixedRangeEdit(AcwUserMappingEditType.FixedRangeEdit,
                    srcControlId, destControlId, srcFunctionId, destFunctionId, newRangeMin);

                Exchange = Fixtures.TitanFixtures.SetFixtureExchangeMapping(Fixtures.Session.CreateToken("Edit Range"),
                     Exchange.NameInformation, new List<AcwUserMappingBase>() { srcEdit }, false);
            }
        }
    }
}
