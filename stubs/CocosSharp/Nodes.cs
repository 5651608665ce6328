// Stand-in for CocosSharp, which doesn't run here: the scene graph. There is no renderer; nodes
// hold what they are set to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CocosSharp
{
	public class CCNode
	{
		readonly List<CCNode> children = new List<CCNode>();
		readonly List<CCEventListener> listeners = new List<CCEventListener>();

		public CCNode Parent { get; private set; }
		public CCScene Scene { get; private set; }
		public CCPoint Position { get; set; }
		public CCPoint AnchorPoint { get; set; }
		public CCSize ContentSize { get; set; }
		public float ScaleX { get; set; } = 1;
		public float ScaleY { get; set; } = 1;
		public float Rotation { get; set; }
		public bool Visible { get; set; } = true;
		public CCColor3B Color { get; set; } = new CCColor3B(255, 255, 255);
		public int ZOrder { get; set; }
		public int Tag { get; set; }

		public float PositionX
		{
			get => Position.X;
			set => Position = new CCPoint(value, Position.Y);
		}

		public float PositionY
		{
			get => Position.Y;
			set => Position = new CCPoint(Position.X, value);
		}

		/// <summary>From position, anchor point, content size and scale.</summary>
		public CCRect BoundingBoxTransformedToWorld
		{
			get
			{
				float width = ContentSize.Width * ScaleX, height = ContentSize.Height * ScaleY;
				// Rotation and every parent's position and scale are ignored here, though
				// CocosSharp folds them into the world box. The result agrees only for an
				// unrotated node whose ancestors sit at the origin unscaled.
				return new CCRect(Position.X - AnchorPoint.X * width, Position.Y - AnchorPoint.Y * height, width, height);
			}
		}

		public void AddChild(CCNode child)
		{
			children.Add(child);
			child.Parent = this;
			if (Scene != null)
				child.Enter(Scene);
		}

		public void AddEventListener(CCEventListener listener, CCNode node)
		{
			node.listeners.Add(listener);
		}

		protected virtual void AddedToScene() { }

		internal void Enter(CCScene scene)
		{
			Scene = scene;
			AddedToScene();
			foreach (CCNode child in children.ToArray())
				child.Enter(scene);
		}

		internal IEnumerable<CCEventListener> ListenersBelow()
		{
			return listeners.Concat(children.ToArray().SelectMany(c => c.ListenersBelow()));
		}
	}

	public class CCScene : CCNode
	{
		public CCScene(CCGameView gameView)
		{
			Enter(this);
		}

		public void AddLayer(CCLayer layer, int zOrder, int tag)
		{
			layer.ZOrder = zOrder;
			layer.Tag = tag;
			AddChild(layer);
		}
	}

	public class CCLayer : CCNode
	{
	}

	public class CCLayerColor : CCLayer
	{
	}

	/// <summary>Finds content files under Assets/Content in the output, through the search paths.</summary>
	public class CCContentManager
	{
		public static CCContentManager SharedContentManager { get; } = new CCContentManager();

		public List<string> SearchPaths { get; set; } = new List<string>();

		internal string PathOf(string fileName)
		{
			string root = Path.Combine(AppContext.BaseDirectory, "Assets", "Content");
			return SearchPaths.Prepend("").Select(p => Path.Combine(root, p, fileName)).FirstOrDefault(File.Exists)
				?? throw new FileNotFoundException("No content file " + fileName, fileName);
		}
	}

	public class CCSprite : CCNode
	{
		public static float DefaultTexelToContentSizeRatio { get; set; } = 1;

		/// <summary>The size in pixels is read from the PNG file's header.</summary>
		public CCSprite(string fileName)
		{
			byte[] header = new byte[24];
			using (FileStream png = File.OpenRead(CCContentManager.SharedContentManager.PathOf(fileName)))
				png.ReadExactly(header);
			int width = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16));
			int height = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20));
			TextureRectInPixels = new CCRect(0, 0, width, height);
			ContentSize = new CCSize(width / DefaultTexelToContentSizeRatio, height / DefaultTexelToContentSizeRatio);
			AnchorPoint = CCPoint.AnchorMiddle;
		}

		public CCRect TextureRectInPixels { get; }
		public CCBlendFunc BlendFunc { get; set; }
	}

	public enum CCEmitterMode { Gravity, Radius }

	/// <summary>Holds its settings; nothing is emitted or drawn.</summary>
	public class CCParticleSystem : CCNode
	{
		public CCParticleSystem(CCPoint position, CCEmitterMode emitterMode)
		{
			Position = position;
			EmitterMode = emitterMode;
		}

		public CCEmitterMode EmitterMode { get; }
		public CCPoint Gravity { get; set; }
		public CCPoint PositionVar { get; set; }
		public float Angle { get; set; }
		public float AngleVar { get; set; }
		public float StartSize { get; set; }
		public float StartSizeVar { get; set; }
		public float EndSize { get; set; }
		public float EndSizeVar { get; set; }
		public float Life { get; set; }
		public float LifeVar { get; set; }
		public float Speed { get; set; }
		public float SpeedVar { get; set; }
		public float EmissionRate { get; set; }
		public CCColor4F StartColor { get; set; }
		public CCColor4F EndColor { get; set; }
	}

	public class CCParticleSmoke : CCParticleSystem
	{
		/// <summary>
		/// Every particle setting is left at zero or its default here, where CocosSharp's smoke
		/// preset fills in its own life, speed, sizes, colours and emission rate.
		/// </summary>
		public CCParticleSmoke(CCPoint position, CCEmitterMode emitterMode) : base(position, emitterMode) { }
	}

	public class CCParticleSun : CCParticleSystem
	{
		/// <summary>
		/// Every setting is left at zero or its default here too, unlike CocosSharp's sun preset,
		/// which sets its own.
		/// </summary>
		public CCParticleSun(CCPoint position, CCEmitterMode emitterMode) : base(position, emitterMode) { }
	}
}
