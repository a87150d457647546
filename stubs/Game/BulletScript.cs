// Stand-in for the game's bullet scripts (Brave.BulletScript: Script, Bullet, Direction, Speed, Offset)
// and the components that run them (BulletScriptSource, BulletScriptSelector), with the ready-made
// SpeedChangingBullet. A source runs a script's Top() once a frame; Fire makes bullets whose
// projectiles come from the bank entry of their name; each fired bullet runs its own Top() and moves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Brave.BulletScript;

/// <summary>Names the script a source runs; CreateInstance makes a fresh script.</summary>
[Serializable]
public class BulletScriptSelector
{
    public string scriptTypeName;

    public bool IsNull { get { return string.IsNullOrEmpty(scriptTypeName); } }

    public virtual Script CreateInstance() { return null; }
}

/// <summary>
/// Runs a script from its selector: Initialize starts it, and it is stepped once a frame from the next
/// frame until it ends, whether or not the source's object is active (the plug-in fires from points it
/// builds as inactive children). A destroyed source stops.
/// </summary>
public class BulletScriptSource : BraveBehaviour
{
    static readonly List<BulletScriptSource> running = new List<BulletScriptSource>();
    int initializedFrame = -1;

    public AIBulletBank BulletManager;
    public BulletScriptSelector BulletScript;
    public Script RootBullet;
    /// <summary>Every bullet fired through this source (also by its bullets) that is not yet destroyed.</summary>
    public List<Bullet> ActiveBullets = new List<Bullet>();

    public bool IsEnded { get { return RootBullet == null || RootBullet.IsEnded; } }

    public void Initialize()
    {
        if (RootBullet != null && !RootBullet.IsEnded) RootBullet.StopTasks();
        RootBullet = BulletScript != null ? BulletScript.CreateInstance() : null;
        if (RootBullet == null) return;
        RootBullet.Source = this;
        RootBullet.BulletBank = BulletManager;
        RootBullet.BulletManager = BulletManager;
        RootBullet.RootTransform = transform;
        RootBullet.Position = transform.position;
        RootBullet.Start();
        initializedFrame = Time.frameCount;
        if (!running.Contains(this)) running.Add(this);
        BulletScriptClock.Ensure();
    }

    public void ForceStop()
    {
        if (RootBullet != null) RootBullet.StopTasks();
    }

    /// <summary>Steps every running script once (not in the frame it was started).</summary>
    internal static void StepAll()
    {
        running.RemoveAll(s => !s || s.IsEnded);
        foreach (var source in running.ToList())
        {
            if (!source || source.IsEnded || source.initializedFrame == Time.frameCount) continue;
            source.RootBullet.Position = source.transform.position;
            source.RootBullet.FrameUpdate();
        }
    }
}

/// <summary>The frame's turn of the running bullet scripts: one active object kept across loads.</summary>
public class BulletScriptClock : MonoBehaviour
{
    static BulletScriptClock instance;

    internal static void Ensure()
    {
        if (instance) return;
        var go = new GameObject("BulletScriptClock");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<BulletScriptClock>();
    }

    public void Update() { BulletScriptSource.StepAll(); }
}

/// <summary>A bullet that goes from its fired speed to newSpeed over term frames; vanishes after destroyTimer frames when that is positive.</summary>
public class SpeedChangingBullet : Bullet
{
    public float newSpeed;
    public int term;
    public int destroyTimer;

    public SpeedChangingBullet(string name, float newSpeed, int term = 60, int destroyTimer = -1, bool suppressVfx = false)
        : base(name, suppressVfx, false, false)
    {
        this.newSpeed = newSpeed;
        this.term = term;
        this.destroyTimer = destroyTimer;
    }

    public override IEnumerator Top()
    {
        ChangeSpeed(new Speed(newSpeed, SpeedType.Absolute), term);
        if (destroyTimer > 0)
        {
            yield return Wait(destroyTimer);
            Vanish(false);
        }
    }
}

/// <summary>Steps a fired bullet once a frame; a destroyed projectile ends its bullet.</summary>
public class BulletScriptRunner : BraveBehaviour
{
    public Bullet bullet;

    public void Update()
    {
        if (bullet != null && !bullet.Destroyed) bullet.FrameUpdate();
    }

    public void OnDestroy()
    {
        if (bullet != null && !bullet.Destroyed) bullet.HandleDestruction(Bullet.DestroyType.Unknown, null, false, false);
    }
}

namespace Brave.BulletScript
{
    public enum DirectionType { Aim, Relative, Absolute, Sequence }
    public enum SpeedType { Absolute, Relative, Sequence }

    /// <summary>A firing direction in degrees: Aim adds it to the angle towards the player, Relative to the parent's
    /// direction, Sequence to the direction of the parent's previous bullet, Absolute takes it as is.</summary>
    public class Direction
    {
        public float direction;
        public DirectionType type;
        public float maxFrameDelta;

        public Direction(float direction = 0f, DirectionType type = DirectionType.Absolute, float maxFrameDelta = -1f)
        {
            this.direction = direction;
            this.type = type;
            this.maxFrameDelta = maxFrameDelta;
        }
    }

    /// <summary>A speed in units per second: Relative adds it to the parent's speed, Sequence to the parent's previous bullet's.</summary>
    public class Speed
    {
        public float speed;
        public SpeedType type;

        public Speed(float speed = 0f, SpeedType type = SpeedType.Absolute)
        {
            this.speed = speed;
            this.type = type;
        }
    }

    /// <summary>Where a bullet is fired from; without one, the firing bullet's position.</summary>
    public class Offset
    {
        public Vector2? overridePosition;

        public static Offset OverridePosition(Vector2 position) { return new Offset { overridePosition = position }; }
    }

    public class Bullet
    {
        public enum DestroyType { Unknown, HitRigidbody, HitTile, DieInAir, Vanish }

        class Task
        {
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public int waitFrames;
            public bool done;
        }

        readonly List<Task> tasks = new List<Task>();
        Vector2 position;
        int speedFramesLeft, directionFramesLeft;
        float speedDelta, speedTarget, directionDelta, directionTarget;
        float? lastFiredDirection, lastFiredSpeed;

        public string BankName;
        public bool SuppressVfx;
        public bool FirstBulletOfAttack;
        public bool ForceBlackBullet;
        /// <summary>Degrees.</summary>
        public float Direction;
        /// <summary>Units per second.</summary>
        public float Speed;
        /// <summary>Units per second, from Direction and Speed by UpdateVelocity.</summary>
        public Vector2 Velocity;
        /// <summary>When set, the bullet is not moved by its velocity; its script sets Position.</summary>
        public bool ManualControl;
        /// <summary>Frames the bullet has run.</summary>
        public int Tick;
        public bool Destroyed;
        public Bullet Parent;
        public BulletScriptSource Source;
        public AIBulletBank BulletBank;
        public AIBulletBank BulletManager;
        public Transform RootTransform;
        public Projectile Projectile;
        /// <summary>The object fired for this bullet (the bank entry's copy).</summary>
        public GameObject ProjectileObject;

        public Bullet(string bankName = null, bool suppressVfx = false, bool firstBulletOfAttack = false, bool forceBlackBullet = false)
        {
            BankName = bankName;
            SuppressVfx = suppressVfx;
            FirstBulletOfAttack = firstBulletOfAttack;
            ForceBlackBullet = forceBlackBullet;
        }

        public Vector2 Position
        {
            get { return position; }
            set
            {
                position = value;
                if (ProjectileObject) ProjectileObject.transform.position = new Vector3(value.x, value.y, ProjectileObject.transform.position.z);
            }
        }

        /// <summary>True once the bullet is destroyed or its Top and tasks have all finished.</summary>
        public bool IsEnded { get { return Destroyed || tasks.All(t => t.done); } }

        /// <summary>Degrees from Position towards the player.</summary>
        public float AimDirection { get { return AngleOf(BulletManager.PlayerPosition() - Position); } }

        public virtual void Initialize() { }
        public virtual IEnumerator Top() { yield break; }
        public virtual void OnBulletDestruction(DestroyType destroyType, SpeculativeRigidbody hitRigidbody, bool preventSpawningProjectiles) { }

        /// <summary>Makes `yield return` wait this many frames.</summary>
        public int Wait(int frames) { return frames; }
        public int Wait(float frames) { return Mathf.RoundToInt(frames); }

        public void StartTask(IEnumerator routine)
        {
            if (routine == null) return;
            var task = new Task();
            task.stack.Push(routine);
            tasks.Add(task);
            Step(task);
        }

        /// <summary>The player's position, led by its velocity by leadAmount over the flight time at speed.</summary>
        public Vector2 GetPredictedTargetPosition(float leadAmount, float speed)
        {
            Vector2 target = BulletManager.PlayerPosition();
            if (speed <= 0f) return target;
            float time = Vector2.Distance(Position, target) / speed;
            return target + BulletManager.PlayerVelocity() * (time * leadAmount);
        }

        public float GetAimDirection(float leadAmount, float speed)
        {
            return AngleOf(GetPredictedTargetPosition(leadAmount, speed) - Position);
        }

        public float RandomAngle() { return UnityEngine.Random.Range(0f, 360f); }

        /// <summary>Sound: not played here.</summary>
        public void PostWwiseEvent(string name, string switchName = null) { }

        public void UpdateVelocity() { Velocity = DegreesToVector(Direction, Speed); }

        public void ChangeSpeed(Speed speed, int term = 1)
        {
            float target = speed.type == SpeedType.Absolute ? speed.speed : Speed + speed.speed;
            if (term <= 0) { Speed = target; speedFramesLeft = 0; return; }
            speedTarget = target;
            speedDelta = (target - Speed) / term;
            speedFramesLeft = term;
        }

        public void ChangeDirection(Direction direction, int term = 1)
        {
            float target = direction.type == DirectionType.Sequence ? Direction + direction.direction : ResolveDirection(direction, Position, Parent ?? this);
            if (term <= 0) { Direction = target; directionFramesLeft = 0; return; }
            directionTarget = Direction + Mathf.DeltaAngle(Direction, target);
            directionDelta = (directionTarget - Direction) / term;
            directionFramesLeft = term;
        }

        public void Fire(Offset offset, Direction direction, Speed speed, Bullet bullet)
        {
            bullet = bullet ?? new Bullet();
            Vector2 at = offset != null && offset.overridePosition.HasValue ? offset.overridePosition.Value : Position;
            bullet.Parent = this;
            bullet.Source = Source;
            bullet.BulletBank = BulletBank;
            bullet.BulletManager = BulletManager;
            bullet.RootTransform = RootTransform;
            bullet.Direction = direction != null ? ResolveDirection(direction, at, this) : Direction;
            bullet.Speed = speed != null ? ResolveSpeed(speed) : Speed;
            lastFiredDirection = bullet.Direction;
            lastFiredSpeed = bullet.Speed;

            GameObject prefab = BulletBank && bullet.BankName != null ? BulletBank.GetBullet(bullet.BankName)?.BulletObject : null;
            GameObject made = prefab ? UnityEngine.Object.Instantiate(prefab, at, Quaternion.Euler(0f, 0f, bullet.Direction)) : new GameObject(bullet.BankName ?? "Bullet");
            made.SetActive(true);
            bullet.ProjectileObject = made;
            bullet.Position = at;
            bullet.Projectile = made.GetComponent<Projectile>();
            made.AddComponent<BulletScriptRunner>().bullet = bullet;
            if (Source) Source.ActiveBullets.Add(bullet);
            bullet.Start();
        }

        public void Fire(Offset offset, Direction direction, Bullet bullet) { Fire(offset, direction, null, bullet); }
        public void Fire(Direction direction, Speed speed, Bullet bullet) { Fire(null, direction, speed, bullet); }
        public void Fire(Direction direction, Bullet bullet) { Fire(null, direction, null, bullet); }

        /// <summary>Destroys the bullet and its projectile, calling OnBulletDestruction.</summary>
        public void Vanish(bool suppressInAirEffects = false)
        {
            HandleDestruction(DestroyType.Vanish, null, false, true);
        }

        /// <summary>Ends the bullet once: stops its tasks, calls OnBulletDestruction, and destroys its object if asked.</summary>
        public void HandleDestruction(DestroyType destroyType, SpeculativeRigidbody hitRigidbody, bool preventSpawningProjectiles, bool destroyObject)
        {
            if (Destroyed) return;
            Destroyed = true;
            StopTasks();
            if (Source) Source.ActiveBullets.Remove(this);
            OnBulletDestruction(destroyType, hitRigidbody, preventSpawningProjectiles);
            if (destroyObject && ProjectileObject) UnityEngine.Object.Destroy(ProjectileObject);
        }

        /// <summary>Runs Initialize and the first step of Top.</summary>
        public void Start()
        {
            Initialize();
            StartTask(Top());
        }

        public void StopTasks()
        {
            foreach (var t in tasks) t.done = true;
        }

        /// <summary>One frame: steps the tasks, applies speed and direction changes, moves by velocity.</summary>
        public void FrameUpdate()
        {
            foreach (var t in tasks.ToList())
            {
                if (Destroyed) return;
                if (t.done) continue;
                if (t.waitFrames > 1) { t.waitFrames--; continue; }
                Step(t);
            }
            if (Destroyed) return;
            if (speedFramesLeft > 0) Speed = --speedFramesLeft == 0 ? speedTarget : Speed + speedDelta;
            if (directionFramesLeft > 0) Direction = --directionFramesLeft == 0 ? directionTarget : Direction + directionDelta;
            UpdateVelocity();
            if (!ManualControl && Velocity != Vector2.zero) Position += Velocity / 60f;
            if (ProjectileObject) ProjectileObject.transform.rotation = Quaternion.Euler(0f, 0f, Direction);
            Tick++;
        }

        void Step(Task task)
        {
            task.waitFrames = 0;
            while (!task.done && task.stack.Count > 0)
            {
                var top = task.stack.Peek();
                if (!top.MoveNext()) { task.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { task.stack.Push(nested); continue; }
                task.waitFrames = y is int frames ? frames : 1;
                return;
            }
            task.done = true;
        }

        float ResolveDirection(Direction d, Vector2 from, Bullet parent)
        {
            switch (d.type)
            {
                case DirectionType.Aim: return AngleOf(BulletManager.PlayerPosition() - from) + d.direction;
                case DirectionType.Relative: return parent.Direction + d.direction;
                case DirectionType.Sequence: return (parent.lastFiredDirection ?? parent.Direction) + d.direction;
                default: return d.direction;
            }
        }

        float ResolveSpeed(Speed s)
        {
            switch (s.type)
            {
                case SpeedType.Relative: return Speed + s.speed;
                case SpeedType.Sequence: return (lastFiredSpeed ?? Speed) + s.speed;
                default: return s.speed;
            }
        }

        static float AngleOf(Vector2 v) { return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg; }
        static Vector2 DegreesToVector(float degrees, float magnitude)
        {
            float r = degrees * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(r) * magnitude, Mathf.Sin(r) * magnitude);
        }
    }

    /// <summary>A bullet script: the root bullet a BulletScriptSource runs, at the source's position.</summary>
    public abstract class Script : Bullet
    {
    }
}
