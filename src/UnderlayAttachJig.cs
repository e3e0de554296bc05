/*
 * Drags an underlay reference into place with an AutoCAD entity jig, collecting one value per
 * drag: the insertion point, a uniform scale or a rotation, chosen by PromptType. Sampler reads
 * the cursor or typed input into the InsertionPoint, ScaleFactor and RotationFactor properties.
 * Update then copies all of them onto the dragged UnderlayReference, so values from earlier drags
 * carry into later ones. The scale and rotation prompts rubber-band from the current
 * InsertionPoint, so that base is only meaningful once the point has been collected. While
 * choosing the scale the user can type the UNITS keyword to reset the drawing's insertion units.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Underlay
{
    class UnderlayAttachJig : EntityJig
    {
        public Point3d InsertionPoint { get; set; }  
        
        public Scale3d ScaleFactor { get; set; } 
     
        public Double RotationFactor { get; set; } 
     
        public Scale3d DefaultScale { get; set; } 
    
        public Double DefaultRotation { get; set; } 
      
        public double UnitsConversionFactor { get; set; } 

        public PromptTypeOptions PromptType { get; set; } 
       
        public bool PageNumberEnable { get; set; } 

        /// <summary>
        /// PageNumber is set only by the constructor, which is why the formatted page text below
        /// can be cached once.
        /// </summary>
        private int PageNumber { get; set; }  
        private string _pageString;
        /// <summary>
        /// Returns null when PageNumberEnable is false, and string concatenation in the prompts
        /// treats that null as empty. Otherwise it formats IDS_PAGENUMBER with PageNumber on first
        /// use and reuses the result.
        /// </summary>
        private string PageString 
        {
            get
            {
                if (PageNumberEnable)
                {
                    if (_pageString == null)
                    {
                        _pageString = string.Format(LocalResources.GetString("IDS_PAGENUMBER"), PageNumber);
                    }
                    return _pageString;
                }
                return null;
            }
        }

        /// <summary>
        /// Starts from the origin, zero rotation and unit scale until the prompts supply values;
        /// the default scale and rotation are only what Enter returns at the scale and rotation
        /// prompts.
        /// </summary>
        public UnderlayAttachJig(UnderlayReference underlay, Scale3d defaultScale, double defaultRotation, int pageNumber)
            : base(underlay)
        {        
            PageNumber = pageNumber;
            DefaultScale = defaultScale;
            DefaultRotation = defaultRotation;
            InsertionPoint = Point3d.Origin;
            RotationFactor = 0;
            ScaleFactor = new Scale3d(1.0);
        }

        /// <summary>
        /// Asks for insertion units and writes the choice to the active drawing's INSUNITS; a
        /// cancelled or failed prompt leaves it unchanged.
        /// </summary>
        private void PromptUnits()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptKeywordOptions pko = new PromptKeywordOptions(("\n" + LocalResources.GetString("IDS_UNITSPROMPT")), @"MM Centimeter Meter Kilometer Inch Foot Yard MILe Unitless");

            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            // Offers the current INSUNITS as the default keyword; for example Feet makes Foot the
            // default.
            switch (db.Insunits)
            {
                case UnitsValue.Millimeters:
                    pko.Keywords.Default = "MM";
                    break;
                case UnitsValue.Centimeters:
                    pko.Keywords.Default = "Centimeter";
                    break;
                case UnitsValue.Meters:
                    pko.Keywords.Default = "Meter";
                    break;
                case UnitsValue.Kilometers:
                    pko.Keywords.Default = "Kilometer";
                    break;
                case UnitsValue.Inches:
                    pko.Keywords.Default = "Inch";
                    break;
                case UnitsValue.Feet:
                    pko.Keywords.Default = "Foot";
                    break;
                case UnitsValue.Yards:
                    pko.Keywords.Default = "Yard";
                    break;
                case UnitsValue.Miles:
                    pko.Keywords.Default = "MILe";
                    break;
                case UnitsValue.Undefined:
                    pko.Keywords.Default = "Unitless";
                    break;
                // Units with no keyword here, such as Decimeters, fall back to Inch as the
                // default.
                default:
                    pko.Keywords.Default = "Inch";
                    break;
            }
            PromptResult pr = ed.GetKeywords(pko);

            if (pr.Status == PromptStatus.OK)
            {
                // Each case string must match a keyword in the list above exactly, including case;
                // an unmatched result changes nothing.
                switch (pr.StringResult)
                {
                    case "MM":
                        db.Insunits = UnitsValue.Millimeters;
                        break;
                    case "Centimeter":
                        db.Insunits = UnitsValue.Centimeters;
                        break;
                    case "Meter":
                        db.Insunits = UnitsValue.Meters;
                        break;
                    case "Kilometer":
                        db.Insunits = UnitsValue.Kilometers;
                        break;
                    case "Inch":
                        db.Insunits = UnitsValue.Inches;
                        break;
                    case "Foot":
                        db.Insunits = UnitsValue.Feet;
                        break;
                    case "Yard":
                        db.Insunits = UnitsValue.Yards;
                        break;
                    case "MILe":
                        db.Insunits = UnitsValue.Miles;
                        break;
                    case "Unitless":
                        db.Insunits = UnitsValue.Undefined;
                        break;
                }
            }
        }

        /// <summary>
        /// Returning false tells the jig nothing changed, so a scale whose X is below 1e-10 (zero
        /// or negative) is never applied and the entity keeps its last applied values.
        /// </summary>
        protected override bool Update()
        {
            if (ScaleFactor.X < 1e-10)
            {
                return false;
            }
            Vector3d ucsXDir = Application.DocumentManager.MdiActiveDocument.Database.Ucsxdir;
            Vector3d ucsYDir = Application.DocumentManager.MdiActiveDocument.Database.Ucsydir;

            UnderlayReference underlay = (UnderlayReference)Entity;


            // The normal is the current UCS Z axis, X cross Y; in the world UCS (1,0,0) x (0,1,0)
            // gives (0,0,1), so the underlay lies in the active UCS plane.
            underlay.Normal = ucsXDir.CrossProduct(ucsYDir);
            underlay.Rotation = RotationFactor;
            underlay.ScaleFactors = ScaleFactor;
            underlay.Position = InsertionPoint;
            return true;
        }

        /// <summary>
        /// Only the prompt matching PromptType is acquired per call; every path returns OK, so
        /// Update runs after each sample.
        /// </summary>
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            switch (PromptType)
            {
                case PromptTypeOptions.InsertionPoint:
                    JigPromptPointOptions ptOpts = new JigPromptPointOptions("\n" + PageString + LocalResources.GetString("IDS_SPECIFYINSERTION"));
                    // Enter (a null response) leaves InsertionPoint unchanged, and 3D coordinates
                    // are accepted as typed.
                    ptOpts.UserInputControls |= UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates | UserInputControls.AnyBlankTerminatesInput;
                    PromptPointResult presult = prompts.AcquirePoint(ptOpts);
                    if (presult.Status == PromptStatus.OK)
                    {
                        InsertionPoint = presult.Value;
                    }
                    break;

                case PromptTypeOptions.ScaleFactor:
                    // The second argument is the keyword list, so typing UNITS ends with
                    // PromptStatus.Keyword instead of a distance.
                    JigPromptDistanceOptions jpdo = new JigPromptDistanceOptions("\n" + PageString + LocalResources.GetString("IDS_SPECIFYSCALE"), "UNITS");

                    jpdo.Cursor = CursorType.RubberBand;
                    // The distance is measured from the insertion point, so dragging 2.5 units
                    // away gives a scale of 2.5.
                    jpdo.BasePoint = InsertionPoint;
                    jpdo.UseBasePoint = true;
                    jpdo.DefaultValue = DefaultScale.X;
                    // Zero and negative entries are refused by the prompt itself, in addition to
                    // the 1e-10 check in Update.
                    jpdo.UserInputControls |= UserInputControls.GovernedByOrthoMode | UserInputControls.NullResponseAccepted | UserInputControls.NoZeroResponseAccepted | UserInputControls.NoNegativeResponseAccepted | UserInputControls.AnyBlankTerminatesInput;
                    PromptDoubleResult dresult = prompts.AcquireDistance(jpdo);
                    
                    if (dresult.Status == PromptStatus.OK)
                    {
                        // A single distance becomes a uniform scale, e.g. 2.5 yields (2.5, 2.5,
                        // 2.5).
                        ScaleFactor = new Scale3d(dresult.Value);
                    }
                    else if (dresult.Status == PromptStatus.None)
                    {
                        // Enter restores the full DefaultScale, all three components, not just the
                        // X value shown as the default.
                        ScaleFactor = DefaultScale;
                    }
                    else if (dresult.Status == PromptStatus.Keyword)
                    {
                        // Changing units leaves ScaleFactor as it was; this sample only updates
                        // INSUNITS.
                        PromptUnits();
                    }
                    break;

                case PromptTypeOptions.RotationFactor:
                    JigPromptAngleOptions japo = new JigPromptAngleOptions("\n" + PageString +  LocalResources.GetString("IDS_SPECIFYROT"));
                    japo.BasePoint = InsertionPoint;
                    japo.Cursor = CursorType.RubberBand;
                    japo.UseBasePoint = true;
                    japo.DefaultValue = DefaultRotation;
                    // Enter returns PromptStatus.None and resets the angle to DefaultRotation; a
                    // cancel leaves RotationFactor unchanged.
                    japo.UserInputControls |= UserInputControls.GovernedByOrthoMode | UserInputControls.NullResponseAccepted;
                    PromptDoubleResult aresult = prompts.AcquireAngle(japo);

                    if (aresult.Status == PromptStatus.OK)
                    {
                        RotationFactor = aresult.Value;
                    }
                    else if (aresult.Status == PromptStatus.None)
                    {
                        RotationFactor = DefaultRotation;
                    }
                    break;                
            }
            return SamplerStatus.OK;
        }
    }
}
