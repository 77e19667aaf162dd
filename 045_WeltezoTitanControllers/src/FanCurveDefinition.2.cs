/*
 * Holds a named fan curve definition with two curves, FanCurve and Curve. Curve is rebuilt from
 * FanCurve whenever MidPoint changes.
 */
using System.Collections.Generic;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
	public class FanCurveDefinition
	{
		private string id = null;
		public string Id
		{
			get{return id;}
			set{id = value;}
		}
		
		private string displayName = null;
		public string DisplayName
		{
			get{return displayName;}
			set{displayName = value;}
		}

		public FanCurveDefinition (string id, string displayName)
		{
			this.id = id;
			this.displayName = displayName;
		}

		private FanCurve fanCurve = FanCurve.Flat;
		public FanCurve FanCurve
		{
			get{return fanCurve;}
			set{fanCurve = value;}
		}
		
		private FanCurve curve = FanCurve.Flat;
		public FanCurve Curve
		{
			get{return curve;}
			set{curve = value;}
		}
		
		private float midPoint = 0.5f;
		public float MidPoint
		{
			get{return midPoint;}
			set
			{
				// Curve is rebuilt only when the value actually differs.
				if(midPoint != value)
				{
					midPoint = value;
					MoveMidPoint(midPoint);
				}
			}
		}
		
		/// <summary>
		/// Takes anchors rebuilt from FanCurve's array form and subtracts the value from the X of
		/// each position and both controls. For example, 0.5 moves an anchor at X 1.0 to 0.5, and
		/// the result is stored in Curve.
		/// </summary>
		private void MoveMidPoint(float translation)
		{
			List<FanBezierAnchor> anchors = FanCurve.FromArray(FanCurve.ToArray()).Anchors;
			
			foreach(var anchor in anchors)
			{
				anchor.FirstControl.X -= translation;
				anchor.Position.X -= translation;
				anchor.SecondControl.X -= translation;
			}
			
			Curve = new FanCurve { Anchors = anchors };
		}
	}
}
