/*
 * Creates, tracks and recycles the live elements for one ElementInfo. Each live element is mapped
 * to its owner: the factory itself for the root, or the generator animation that spawned it.
 * Destroying elements by owner drives regeneration. A source change drops generators whose info
 * left the source, adds newly listed animations to live elements, starts new generators and then
 * replaces the root. Destroyed elements are reset and stacked for reuse, and their animations go
 * back to a shared pool.
 */
using Weltezo.Titan.PixelMapper.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.PixelMapper.Engine
{
	class EffectElementFactory : IDisposable
	{
		EffectTimer clock;
		ElementInfo element;
		/// <summary>
		/// Generator animations started for the current source, one per GeneratorAnimationInfo
		/// found in its Animations.
		/// </summary>
		List<EffectGeneratorAnimation> generatorChain = new List<EffectGeneratorAnimation>();
		/// <summary>
		/// Copy of Source.Animations taken at the end of the last OnSourceChanged, used to find
		/// which animations are new.
		/// </summary>
		List<AnimationInfo> sourceAnimations = new List<AnimationInfo>();
		/// <summary>
		/// Maps each live element to its owner, this factory or a generator animation; its count is
		/// checked against MaxChildren.
		/// </summary>
		Dictionary<EffectElement, Object> childMap = new Dictionary<EffectElement, Object>();
		/// <summary>
		/// Reset elements waiting to be reused; CreateElement only looks at the top one.
		/// </summary>
		Stack<EffectElement> reusePool = new Stack<EffectElement>();
		ReuseDictionary animationPool = new ReuseDictionary();
		/// <summary>
		/// Set by Dispose so GenerateElement stops producing elements afterwards.
		/// </summary>
		bool disposed = false;

		/// <summary>
		/// The maximum number of children allowed per effect element. Prevents leaking
		/// and bad extreme case performance.
		/// </summary>
		public const int MaxChildren = 800;

		public EffectElementFactory()
		{

		}

		public EffectTimer Clock
		{
			get { return clock; }
			protected set
			{
				if(clock != value)
				{
					clock = value;
				}
			}
		}

		/// <summary>
		/// Stores the clock that elements and generators created later are bound to; elements
		/// already created keep their own clock.
		/// </summary>
		internal void BindTimer(EffectTimer clock)
		{
			Clock = clock;
		}

		public ElementInfo Source
		{
			get { return element; }
			// Swapping the source moves the change subscription to the new info and rebuilds the
			// generators and elements.
			set
			{
				if(element != value)
				{
					if(element != null)
					{
						element.ElementChanged -= element_ElementChanged;
					}
					element = value;
					if(element != null)
					{
						element.ElementChanged += element_ElementChanged;
					}
					OnSourceChanged();
				}
			}
		}

		void element_ElementChanged(object sender, EventArgs e)
		{
			OnSourceChanged();
		}

		/// <summary>
		/// Order matters. Stale generators and their elements go first. Live elements then get only
		/// animations missing from the previous copy. New generators start before the root is
		/// replaced, and the copy is refreshed last so the next call compares against this one.
		/// </summary>
		void OnSourceChanged()
		{
			List<EffectGeneratorAnimation> killed = new List<EffectGeneratorAnimation>();
			List<EffectGeneratorAnimation> existing = new List<EffectGeneratorAnimation>();
			// Remove or lock existing generators
			foreach(EffectGeneratorAnimation generator in generatorChain)
			{
				if(Source.Animations.Contains(generator.Source))
				{
					existing.Add(generator);
				}
				else
				{
					DestroyElementsFromOwner(generator);
					killed.Add(generator);
				}
			}
			// Removal happens in a second loop because generatorChain cannot be modified while the
			// first loop enumerates it.
			foreach(EffectGeneratorAnimation generator in killed)
			{
				generatorChain.Remove(generator);
				generator.GeneratorStateChanged -= OnGeneratorStateChanged;
				generator.Dispose();
			}

			// Determine new animations to apply to existing generators
			List<AnimationInfo> newAnimations = (Source != null ?
				Algorithms.SetDifference(Source.Animations, sourceAnimations) : new List<AnimationInfo>()).ToList();

			// newAnimations holds entries in Source.Animations that are not in the previous copy.
			// For example, a copy of {A,B} and a source of {A,B,C} gives {C}, so only C is added
			// to each live element.
			if(newAnimations.Count > 0)
			{
				// Add new animations to existing objects. This also deals with updates because EffectObject
				// re-reads all of its properties when Source changes.
				foreach(KeyValuePair<EffectElement, Object> child in childMap)
				{
					foreach(AnimationInfo animation in newAnimations)
					{
						AddAnimationToElement(child.Key, animation);
					}
				}
			}


			// Apply non-generator animations and create new generators
			Boolean renderedSynchronously = false;
			if(Source != null)
			{
				foreach(AnimationInfo animation in Source.Animations)
				{
					if(animation is GeneratorAnimationInfo)
					{
						EffectGeneratorAnimation generator = existing.FirstOrDefault(f => f.Source == animation);
						if(generator == null)
						{
							generator = CreateAnimation(animation);
							generator.GeneratorStateChanged += OnGeneratorStateChanged;
							generator.ElementFactory = this;
							generator.BindTimer(Clock);
							generatorChain.Add(generator);
							// Each new generator's Start receives the flag so far and replaces it
							// with its result; a true result skips generating a fresh root below.
							renderedSynchronously = generator.Start(renderedSynchronously);
						}
					}
				}
			}

			// If a new chain was generated, destroy all the old stuff and generate the new root
			DestroyElementsFromOwner(this);
			// The old root is always removed; a new root is generated only when no new generator
			// reported rendering synchronously.
			if(!renderedSynchronously)
			{
				GenerateElement(this);
			}
			// A new list is made so later edits to Source.Animations do not alter this copy.
			this.sourceAnimations = Source != null ? new List<AnimationInfo>(Source.Animations) : new List<AnimationInfo>();
		}

		/// <summary>
		/// When the generator that raised the event has stopped generating and no generator in the
		/// chain is still generating, its elements and the root are destroyed and a new root is
		/// generated.
		/// </summary>
		void OnGeneratorStateChanged(Object sender, EventArgs e)
		{
			EffectGeneratorAnimation animation = sender as EffectGeneratorAnimation;
			if(animation != null)
			{
				if(!animation.Generating)
				{
					if(!generatorChain.Any(gen => gen.Generating))
					{
						// If all animations have completed their generation cycle, then kill everything out,
						// Rebirth, etc.
						DestroyElementsFromOwner(animation);

						DestroyElementsFromOwner(this);
						GenerateElement(this);
					}
				}
			}
		}

		void DestroyElementsFromOwner(Object generator)
		{
			// ToList collects the matches first because DestroyElement removes entries from
			// childMap inside the loop.
			foreach(EffectElement element in childMap.Where(v => v.Value == generator).Select(i => i.Key).ToList())
			{
				DestroyElement(element);
			}
		}

		public event EventHandler<EffectElementLifeEventArgs> ElementGenerated;

		protected void RaiseElementGenerated(EffectElement visual)
		{
			if(ElementGenerated != null)
			{
				ElementGenerated(this, new EffectElementLifeEventArgs { Element = visual });
			}
		}

		public event EventHandler<EffectElementLifeEventArgs> ElementKilled;

		protected void RaiseElementKilled(EffectElement visual)
		{
			if(ElementKilled != null)
			{
				ElementKilled(this, new EffectElementLifeEventArgs { Element = visual });
			}
		}



		#region IDisposable Members

		public void Dispose()
		{
			// Setting disposed first makes GenerateElement return null from here on, including
			// during the teardown below.
			disposed = true;
			Clock = null;
			if(element != null)
			{
				element.ElementChanged -= element_ElementChanged;
			}
			foreach(EffectGeneratorAnimation generator in generatorChain)
			{
				generator.GeneratorStateChanged -= OnGeneratorStateChanged;
				generator.Dispose();
			}
			generatorChain.Clear();
			// Iterates a copy of the keys because DestroyElement removes from childMap; the
			// destroyed elements land in reusePool and are disposed by the next loop.
			foreach(EffectElement element in childMap.Keys.ToList())
			{
				DestroyElement(element);
			}
			childMap.Clear();
			foreach(EffectElement released in reusePool)
			{
				// We call directly because the reuse objects in an element are only
				// reuseable when the element itself is reuseable.
				released.Dispose();
			}
			reusePool.Clear();
		}

		#endregion

		internal void RenderFrame()
		{

		}

		public IEnumerable<EffectElement> GetElementsByOwner(Object owner)
		{
			// Returned as a new list, so the result does not change as childMap does.
			return childMap.Where(i => i.Value == owner).Select(i => i.Key).ToList();
		}

		public IEnumerable<EffectElement> GetElementsByAnimation(AnimationInfo anim)
		{
			// Only elements owned by a generator animation whose GeneratorInfo is anim match; the
			// factory-owned root never does.
			return childMap.Where(i => i.Value is EffectGeneratorAnimation && ((EffectGeneratorAnimation)i.Value).GeneratorInfo == anim).Select(i => i.Key).ToList();
		}

		/// <summary>
		/// Returns null once disposed or while MaxChildren elements are live; with 800 mapped
		/// elements nothing is created. Otherwise the element gets the factory's clock and every
		/// animation in Source.Animations before ElementGenerated is raised.
		/// </summary>
		public EffectElement GenerateElement(Object owner)
		{
			if(disposed || childMap.Count >= MaxChildren)
			{
				return null;
			}

			EffectElement element = CreateElement(Source);
			element.BindTimer(Clock);
			childMap.Add(element, owner);
			foreach(AnimationInfo animation in Source.Animations)
			{
				AddAnimationToElement(element, animation);
			}
			RaiseElementGenerated(element);
			return element;
		}

		void AddAnimationToElement(EffectElement element, AnimationInfo animation)
		{
			// Element animations are chosen by TypeId string; an unlisted id adds none. Each
			// pooled animation gets its source and factory before BindElement, and is bound to the
			// element's clock rather than the factory's.
			switch(animation.TypeId)
			{
				case "LinearMovementAnimation":
					EffectElementAnimation linearAnimation = animationPool.New<EffectLinearMovementAnimation>();
					linearAnimation.Source = animation;
					linearAnimation.ElementFactory = this;
					linearAnimation.BindElement(element);
					linearAnimation.BindTimer(element.Clock);
					break;
				case "SpinAnimation":
					EffectElementAnimation spinAnimation = animationPool.New<EffectSpinAnimation>();
					spinAnimation.Source = animation;
					spinAnimation.ElementFactory = this;
					spinAnimation.BindElement(element);
					spinAnimation.BindTimer(element.Clock);
					break;
				case "ZoomAnimation":
					EffectElementAnimation zoomAnimation = animationPool.New<EffectZoomAnimation>();
					zoomAnimation.Source = animation;
					zoomAnimation.ElementFactory = this;
					zoomAnimation.BindElement(element);
					zoomAnimation.BindTimer(element.Clock);
					break;
				case "OpacityAnimation":
					EffectElementAnimation opacityAnimation = animationPool.New<EffectOpacityAnimation>();
					opacityAnimation.Source = animation;
					opacityAnimation.ElementFactory = this;
					opacityAnimation.BindElement(element);
					opacityAnimation.BindTimer(element.Clock);
					break;
				case "Displacement":
					EffectElementAnimation displacementAnimation = animationPool.New<EffectDisplacementAnimation>();
					displacementAnimation.Source = animation;
					displacementAnimation.ElementFactory = this;
					displacementAnimation.BindElement(element);
					displacementAnimation.BindTimer(element.Clock);
					break;
				case "GridFit":
					EffectElementAnimation gridFitAnimation = animationPool.New<EffectGridFitAnimation>();
					gridFitAnimation.Source = animation;
					gridFitAnimation.ElementFactory = this;
					gridFitAnimation.BindElement(element);
					gridFitAnimation.BindTimer(element.Clock);
					break;
			}

			// Separately from the switch, gradient fill infos are matched by type and get a pooled
			// visual effect bound to the element and its clock; any other info adds nothing here.
			EffectVisualEffect visualEffect = null;
			if(animation is LinearGradientFillVisualEffectInfo)
			{
				visualEffect = animationPool.New<LinearGradientFillVisualEffect>();
			}
			else if(animation is RadialGradientFillVisualEffectInfo)
			{
				visualEffect = animationPool.New<RadialGradientFillVisualEffect>();
			}
			if(visualEffect != null)
			{
				visualEffect.Source = animation as VisualEffectInfo;
				visualEffect.BindElement(element);
				visualEffect.BindTimer(element.Clock);
			}
		}

		protected EffectElement CreateElement(ElementInfo source)
		{
			EffectElement element;
			// A pooled element is reused only when its concrete type suits the source, and only
			// its Source is replaced.
			Type type = ElementTypeFor(source);
			// Only the top of the stack is checked, so when it has a different type a new instance
			// is created even if a matching element sits lower down.
			if(reusePool.Count > 0 && reusePool.Peek().GetType() == type)
			{
				element = reusePool.Pop();
			}
			else
			{
				element = (EffectElement)Activator.CreateInstance(type);
			}
			element.Source = source;
			return element;
		}

		static Type ElementTypeFor(ElementInfo source)
		{
			// The first matching test wins, so the order matters where one info type derives from
			// another; a source matching none gets a plain EffectElement.
			if(source is StarElementInfo)
			{
				return typeof(EffectStarElement);
			}
			else if(source is SwirlElementInfo)
			{
				return typeof(EffectSwirlElement);
			}
			else if(source is SpiralElementInfo)
			{
				return typeof(EffectSpiralElement);
			}
			else if(source is TextElementInfo)
			{
				return typeof(EffectTextElement);
			}
			else if(source is PictureElementInfo)
			{
				return typeof(EffectPictureElement);
			}
			else if(source is GeometryElementInfo)
			{
				return typeof(EffectGeometryElement);
			}
			else if(source is BoundedElementInfo)
			{
				return typeof(EffectBoundedElement);
			}
			return typeof(EffectElement);
		}

		static EffectGeneratorAnimation CreateAnimation(AnimationInfo animation)
		{
			return new EffectGeneratorAnimation
			{
				Source = animation
			};
		}

		/// <summary>
		/// Removes the element from the map and raises ElementKilled while the element is still
		/// intact. It then returns each of its animations to the pool, resets it and pushes it for
		/// reuse.
		/// </summary>
		public void DestroyElement(EffectElement element)
		{
			childMap.Remove(element);
			RaiseElementKilled(element);
			foreach(IReuseable reuseable in element.Animations)
			{
				animationPool.Release(reuseable);
			}
			element.Reset();
			reusePool.Push(element);
		}
	}

	/// <summary>
	/// Carries the element passed with ElementGenerated and ElementKilled.
	/// </summary>
	class EffectElementLifeEventArgs : EventArgs
	{
		public EffectElement Element
		{
			get;
			set;
		}
	}
}
