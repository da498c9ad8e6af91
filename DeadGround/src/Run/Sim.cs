/*
 * Runs one fight at 60 ticks a second: each Step brings the boss and enemies on schedule, moves
 * the player, fires, moves bodies and shots, resolves contact, reaps the dead, collects gems and
 * may open a level-up offer. Callers call Step while Status is Running and must call Choose once
 * it becomes ChoosingUpgrade, since Step does nothing until then. Acts follow one another inside
 * the same Sim; a boss kill empties the field and moves to the next arena, and the final boss wins
 * the run. Tallies, taken upgrades and visited arenas build up for Result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DeadGround.Content;
using DeadGround.Core;
using DeadGround.Stats;

namespace DeadGround.Run;

/// <summary>
/// One run, stepped a tick at a time. Everything random comes from one System.Random seeded by
/// the run's seed, and the maths from DeterministicMath, so a seed, content and inputs always
/// give the same run.
/// </summary>
public sealed class Sim
{
    private readonly ulong _seed;
    private readonly ContentPack _content;
    private readonly SimConfig _config;
    /// <summary>
    /// Spawn types, spawn points and card draws all come from this one generator in call order, so
    /// adding a draw shifts every later one for a seed.
    /// </summary>
    private readonly Random _random;
    /// <summary>
    /// Every granted modifier, tagged with its upgrade's index; stats are recomputed from the whole
    /// list.
    /// </summary>
    private readonly List<Modifier> _modifiers = new();
    private readonly List<TakenUpgrade> _taken = new();
    private readonly List<int> _arenas = new();
    private readonly List<Body> _enemies = new();
    private readonly List<Shot> _shots = new();
    private readonly List<Gem> _gems = new();
    private readonly List<SimEvent> _events = new();

    /// <summary>Indexed by enemy ordinal, the boss in the slot after the enemies.</summary>
    private readonly int[] _killsByType;

    /// <summary>Damage the player took from each enemy ordinal, the boss in the slot after them.</summary>
    private readonly float[] _damageByType;

    private readonly int[] _offersByUpgrade;
    private ArenaDef _arena = null!;
    private Body? _boss;
    private Vec2 _velocity;
    private Vec2 _dodgeDirection;
    private int _act;
    /// <summary>
    /// Tick at which the current act began; the boss's arrival and the spawn rhythm are timed from
    /// it.
    /// </summary>
    private int _actStart;
    private int _actsCleared;
    private int _kills;
    private int _deathSource = -1;
    private int _dodgeTicks;
    private int _dodgeCooldown;
    private int _invulnerable;
    /// <summary>
    /// A float so fractional intervals carry over: at FireRate 7 each shot adds about 8.57 ticks,
    /// so shots come 8 or 9 ticks apart.
    /// </summary>
    private float _fireCooldown;
    /// <summary>
    /// Progress toward the next level, spent on each level-up; _experience is the running total
    /// reported in Result.
    /// </summary>
    private float _xp;
    private float _experience;

    public Sim(ulong seed, ContentPack content, int weapon, int arena)
    {
        _seed = seed;
        _content = content;
        _config = content.Config;
        // XORs the high half of the seed into the low half and truncates to the int that Random
        // takes: 0x1_00000002 gives 3.
        _random = new Random(unchecked((int)(seed ^ (seed >> 32))));
        // One slot per enemy type plus one for the boss, whose Type is Enemies.Count.
        _killsByType = new int[content.Enemies.Count + 1];
        _damageByType = new float[content.Enemies.Count + 1];
        _offersByUpgrade = new int[content.Upgrades.Count];

        WeaponDef gun = content.Weapons[weapon];
        Stats.SetBase(Stat.MaxHealth, _config.PlayerMaxHealth);
        Stats.SetBase(Stat.MoveSpeed, _config.MoveSpeed);
        Stats.SetBase(Stat.DodgeDistance, _config.DodgeDistance);
        Stats.SetBase(Stat.DodgeCooldown, _config.DodgeCooldownTicks);
        Stats.SetBase(Stat.PickupRadius, _config.PickupRadius);
        Stats.SetBase(Stat.ProjectileSize, _config.ProjectileRadius);
        Stats.SetBase(Stat.Knockback, _config.KnockbackSpeed);
        Stats.SetBase(Stat.Damage, gun.Damage);
        Stats.SetBase(Stat.FireRate, gun.FireRate);
        Stats.SetBase(Stat.ProjectileSpeed, gun.ProjectileSpeed);
        Stats.SetBase(Stat.Range, gun.Range);
        Stats.SetBase(Stat.ProjectileCount, 1f);
        Stats.SetBase(Stat.XpGain, 1f);
        // With no modifiers yet, this turns the bases into the starting stats, so health starts
        // full.
        Stats.Recompute(ReadOnlySpan<Modifier>.Empty);
        PlayerHealth = Stats[Stat.MaxHealth];
        Enter(arena, 0);
    }

    public SimStatus Status { get; private set; }

    public int Tick { get; private set; }

    public int Level { get; private set; } = 1;

    public StatBlock Stats { get; } = new();

    public Vec2 PlayerPosition { get; private set; }

    public float PlayerHealth { get; private set; }

    /// <summary>Zero while no boss is in the arena.</summary>
    public Vec2 BossPosition => _boss?.Position ?? Vec2.Zero;

    public float BossHealth => _boss?.Health ?? 0f;

    /// <summary>The cards to choose from while ChoosingUpgrade; empty otherwise.</summary>
    public IReadOnlyList<UpgradeCard> Offer { get; private set; } = [];

    /// <summary>What happened on the last tick.</summary>
    public IReadOnlyList<SimEvent> Events => _events;

    /// <summary>Adds the upgrade's modifiers; a rise in MaxHealth heals by as much.</summary>
    public void Grant(int upgrade)
    {
        UpgradeDef def = _content.Upgrades[upgrade];
        _taken.Add(new TakenUpgrade(upgrade, def.Id, Tick, Level));
        float before = Stats[Stat.MaxHealth];
        // Modifiers are copied with SourceId set to the upgrade's index; taking an upgrade twice
        // stacks its modifiers.
        foreach (Modifier modifier in def.Modifiers) _modifiers.Add(modifier with { SourceId = upgrade });
        Stats.Recompute(CollectionsMarshal.AsSpan(_modifiers));
        // Only a rise heals: MaxHealth going from 100 to 120 adds 20, while a fall waits for
        // MovePlayer's cap.
        PlayerHealth += Math.Max(0f, Stats[Stat.MaxHealth] - before);
    }

    /// <summary>Takes an offered card and lets the run go on.</summary>
    public void Choose(int card)
    {
        Grant(Offer[card].UpgradeIndex);
        Offer = [];
        Status = SimStatus.Running;
    }

    /// <summary>One tick; does nothing unless Running.</summary>
    public void Step(InputFrame input)
    {
        if (Status != SimStatus.Running) return;
        _events.Clear();
        ProgressionDef progression = _content.Progression;
        ActDef act = progression.Acts[_act];
        // Bosses cycle by act: three acts with two bosses bring the first boss back in act three.
        BossDef bossDef = _content.Bosses[_act % _content.Bosses.Count];
        int actTick = Tick - _actStart;
        if (_boss is null && actTick == act.BossTick)
        {
            _boss = new Body(_content.Enemies.Count, new Vec2(_arena.Width / 2f, _arena.Height * 0.15f), act.BossHealth, bossDef.Speed, bossDef.Radius, bossDef.ContactDamage);
            _enemies.Add(_boss);
            Emit(SimEventKind.BossArrived, _boss.Position, Vec2.Zero, act.BossHealth);
        }

        // One spawn every SpawnIntervalTicks from the act's start, act tick 0 included, skipped
        // while the list is at EnemyCapacity.
        if (actTick % _content.Director.SpawnIntervalTicks == 0 && _enemies.Count < _config.EnemyCapacity) Spawn();

        MovePlayer(input);
        if (_fireCooldown > 0f) _fireCooldown -= 1f;
        if (input.Fire && _fireCooldown <= 0f)
        {
            _fireCooldown += 60f / Stats[Stat.FireRate];
            float speed = Stats[Stat.ProjectileSpeed];
            // Life in ticks is range over speed: Range 300 at speed 600 lasts 30 ticks.
            Fan(PlayerPosition, input.Aim, (int)Stats[Stat.ProjectileCount], speed, (int)(Stats[Stat.Range] / speed * 60f), (int)Stats[Stat.Pierce], Stats[Stat.Damage], Stats[Stat.ProjectileSize], -1);
        }

        int sinceBoss = actTick - act.BossTick;
        // The boss fires every ShotIntervalTicks after its arrival tick, not on it, aimed at the
        // player's current position.
        if (_boss is not null && sinceBoss > 0 && sinceBoss % bossDef.ShotIntervalTicks == 0)
        {
            // Long enough to cross width plus height; using the boss's Type as source files hits
            // under the boss's damage slot.
            int life = (int)((_arena.Width + _arena.Height) / bossDef.ShotSpeed * 60f);
            Fan(_boss.Position, PlayerPosition - _boss.Position, bossDef.ShotCount, bossDef.ShotSpeed, life, 0, bossDef.ShotDamage, _config.ProjectileRadius, _boss.Type);
        }

        foreach (Body body in _enemies)
        {
            // Bodies walk straight at the player and drift by Push, which decays by a fixed
            // fraction each tick; the boss is never pushed, so it only walks.
            body.Position += (PlayerPosition - body.Position).Normalized() * (body.Speed / 60f) + body.Push * (1f / 60f);
            body.Push -= body.Push * _config.KnockbackDecayFraction;
        }

        MoveShots();
        foreach (Body body in _enemies)
        {
            // Bodies killed by shots this tick deal no contact, and any invulnerability still left
            // skips contact altogether.
            if (_invulnerable > 0 || body.Health <= 0f || (body.Position - PlayerPosition).Length >= body.Radius + _config.PlayerRadius) continue;
            Hurt(body.ContactDamage, body.Type);
            if (Stats[Stat.Thorns] > 0f) Damage(body, Stats[Stat.Thorns], Vec2.Zero);
        }

        Reap();
        Collect();
        // XpBase 5 and exponent 1.5 at Level 4 need 5 × 8 = 40.
        float need = progression.XpBase * DeterministicMath.Pow(Level, progression.XpExponent);
        // No level-up on the tick the run ends; at most one level comes per tick, with any surplus
        // waiting until after Choose.
        if (Status == SimStatus.Running && _xp >= need)
        {
            _xp -= need;
            Level++;
            Emit(SimEventKind.LevelUp, PlayerPosition, Vec2.Zero, Level);
            Offer = Draw();
            Status = SimStatus.ChoosingUpgrade;
        }

        Tick++;
    }

    /// <summary>Everything collected so far.</summary>
    public RunResult Result() =>
        new(_seed, _content.Hash, Tick, Status, Level, _experience, _kills, _killsByType, _damageByType, _offersByUpgrade, _deathSource, _taken, _arenas, _actsCleared);

    /// <summary>
    /// Velocity and health carry over between acts; only position and act timing reset.
    /// </summary>
    private void Enter(int arena, int startTick)
    {
        _arenas.Add(arena);
        _arena = _content.Arenas[arena];
        _actStart = startTick;
        PlayerPosition = new Vec2(_arena.Width / 2f, _arena.Height / 2f);
    }

    /// <summary>A random enemy at a random point of the arena's edge.</summary>
    private void Spawn()
    {
        int type = _random.Next(_content.Enemies.Count);
        EnemyDef def = _content.Enemies[type];
        // t walks the perimeter, of length 2(w + h), over the top, bottom, left and right edges in
        // turn: with w 800 and h 600, t 1000 lands at (200, 600).
        float w = _arena.Width, h = _arena.Height, t = (float)_random.NextDouble() * 2f * (w + h);
        Vec2 at = t < w ? new(t, 0f) : t < 2f * w ? new(t - w, h) : t < 2f * w + h ? new(0f, t - 2f * w) : new(w, t - 2f * w - h);
        _enemies.Add(new Body(type, at, def.Health, def.Speed, def.Radius, def.ContactDamage));
    }

    private void MovePlayer(InputFrame input)
    {
        Vec2 target = input.Move * Stats[Stat.MoveSpeed];
        // Velocity eases toward input × MoveSpeed, by the acceleration fraction while input is
        // held and the deceleration fraction otherwise.
        _velocity += (target - _velocity) * (target.Length > 0f ? _config.AccelerationFraction : _config.DecelerationFraction);
        Vec2 position = PlayerPosition + _velocity * (1f / 60f);
        // Counting down before the dodge check lets a cooldown of N allow the next dodge no sooner
        // than N ticks later.
        if (_dodgeCooldown > 0) _dodgeCooldown--;
        if (_invulnerable > 0) _invulnerable--;
        if (input.Dodge && _dodgeTicks == 0 && _dodgeCooldown == 0)
        {
            // Along the move input, else along the aim; with neither the dodge has no direction
            // but still costs the cooldown and grants invulnerability.
            _dodgeDirection = (input.Move.Length > 0f ? input.Move : input.Aim).Normalized();
            _dodgeTicks = _config.DodgeDurationTicks;
            _dodgeCooldown = (int)Stats[Stat.DodgeCooldown];
            _invulnerable = Math.Max(_invulnerable, _config.DodgeInvulnerableTicks);
            Emit(SimEventKind.Dodge, position, _dodgeDirection, 0f);
        }

        if (_dodgeTicks > 0)
        {
            _dodgeTicks--;
            // The dodge covers DodgeDistance in equal steps, starting on the tick it is pressed.
            position += _dodgeDirection * (Stats[Stat.DodgeDistance] / _config.DodgeDurationTicks);
        }

        float r = _config.PlayerRadius;
        PlayerPosition = new Vec2(Math.Clamp(position.X, r, _arena.Width - r), Math.Clamp(position.Y, r, _arena.Height - r));
        // Regeneration is per second; the cap also trims health left above a lowered MaxHealth.
        PlayerHealth = Math.Min(Stats[Stat.MaxHealth], PlayerHealth + Stats[Stat.Regeneration] / 60f);
    }

    /// <summary>Count shots fanned FanSpreadRadians apart around aim; source -1 is the player's.</summary>
    private void Fan(Vec2 from, Vec2 aim, int count, float speed, int life, int pierce, float damage, float radius, int source)
    {
        for (int i = 0; i < count && _shots.Count < _config.ProjectileCapacity; i++)
        {
            // Centred on the aim: 3 shots sit at −1, 0 and +1 spreads, 2 shots at ±0.5; shots past
            // ProjectileCapacity are not fired.
            Vec2 direction = aim.Normalized().Rotated((i - (count - 1) / 2f) * _config.FanSpreadRadians);
            _shots.Add(new Shot(from, direction * speed, life, pierce, damage, radius, source));
            Emit(SimEventKind.Shot, from, direction, damage, source);
        }
    }

    private void MoveShots()
    {
        for (int i = _shots.Count - 1; i >= 0; i--)
        {
            Shot shot = _shots[i];
            shot.Position += shot.Velocity * (1f / 60f);
            // A shot whose life runs out still gets this tick's collision check.
            bool spent = --shot.Life <= 0;
            if (shot.Source >= 0)
            {
                if (_invulnerable == 0 && (shot.Position - PlayerPosition).Length < shot.Radius + _config.PlayerRadius)
                {
                    Hurt(shot.Damage, shot.Source);
                    spent = true;
                }
            }
            else
            {
                foreach (Body body in _enemies)
                {
                    // LastHit keeps a shot from striking the same body again while it still
                    // overlaps; only the latest body is remembered.
                    if (body == shot.LastHit || body.Health <= 0f || (shot.Position - body.Position).Length >= shot.Radius + body.Radius) continue;
                    shot.LastHit = body;
                    Damage(body, shot.Damage, shot.Velocity.Normalized() * Stats[Stat.Knockback]);
                    // Pierce counts the enemies a shot passes through after the first.
                    if (shot.Pierce-- == 0)
                    {
                        // With Pierce 2 the checks see 2, 1 and 0, so the shot hits three bodies.
                        spent = true;
                        break;
                    }
                }
            }

            if (spent) _shots.RemoveAt(i);
        }
    }

    private void Damage(Body body, float amount, Vec2 push)
    {
        body.Health -= amount;
        if (body != _boss) body.Push = push;
        Emit(SimEventKind.Hit, body.Position, push, amount, body.Type);
    }

    private void Hurt(float amount, int source)
    {
        // Armor is subtracted per hit, floored at zero; a fully blocked hit is still recorded and
        // still grants invulnerability.
        float taken = Math.Max(0f, amount - Stats[Stat.Armor]);
        PlayerHealth -= taken;
        _damageByType[source] += taken;
        _invulnerable = _config.HitInvulnerableTicks;
        Emit(SimEventKind.PlayerHit, PlayerPosition, Vec2.Zero, taken, source);
        // After a death the rest of the tick still runs.
        if (PlayerHealth > 0f) return;
        PlayerHealth = 0f;
        Status = SimStatus.PlayerDied;
        _deathSource = source;
    }

    /// <summary>Counts this tick's kills, drops their gems, and clears the act when the boss fell.</summary>
    private void Reap()
    {
        foreach (Body body in _enemies)
        {
            if (body.Health > 0f) continue;
            _kills++;
            _killsByType[body.Type]++;
            Emit(SimEventKind.Kill, body.Position, Vec2.Zero, 0f, body.Type);
            // The boss counts as a kill but drops nothing; a gem is worth the type's full health ×
            // GemXpPerHealth, so health 20 at 0.5 gives 10.
            if (body != _boss && _gems.Count < _config.GemCapacity)
                _gems.Add(new Gem(body.Position, _content.Enemies[body.Type].Health * _content.Progression.GemXpPerHealth));
        }

        // Removed after the loop rather than during enumeration; a dead boss leaves the list here
        // too.
        _enemies.RemoveAll(body => body.Health <= 0f);
        if (_boss is not { Health: <= 0f }) return;
        _actsCleared++;
        Emit(SimEventKind.ActCleared, _boss.Position, Vec2.Zero, _actsCleared);
        _boss = null;
        // The last act's boss wins the run and leaves the field as it is.
        if (++_act == _content.Progression.Acts.Count)
        {
            Status = SimStatus.PlayerWon;
            return;
        }

        _enemies.Clear();
        _shots.Clear();
        _gems.Clear();
        // Arenas cycle, wrapping at the end; the act starts at Tick + 1 because Tick rises at the
        // end of this Step, so the next Step sees act tick 0.
        Enter((_arenas[^1] + 1) % _content.Arenas.Count, Tick + 1);
    }

    /// <summary>Gems inside PickupRadius fly in and are collected for experience.</summary>
    private void Collect()
    {
        for (int i = _gems.Count - 1; i >= 0; i--)
        {
            Gem gem = _gems[i];
            Vec2 gap = PlayerPosition - gem.Position;
            // Outside PickupRadius a gem stays put; inside it flies GemAttractSpeed units a second
            // and is taken within GemCollectRadius.
            if (gap.Length > Stats[Stat.PickupRadius]) continue;
            gem.Position += gap.Normalized() * (_config.GemAttractSpeed / 60f);
            if ((PlayerPosition - gem.Position).Length > _config.GemCollectRadius) continue;
            float xp = gem.Value * Stats[Stat.XpGain];
            _xp += xp;
            _experience += xp;
            _gems.RemoveAt(i);
            Emit(SimEventKind.Pickup, gem.Position, Vec2.Zero, xp);
        }
    }

    /// <summary>CardsOffered distinct upgrades, each drawn with its rarity's weight.</summary>
    private UpgradeCard[] Draw()
    {
        Catalogue<UpgradeDef> upgrades = _content.Upgrades;
        var cards = new List<UpgradeCard>();
        // Cards already drawn weigh zero, which keeps the offer's upgrades distinct.
        float Weight(int i) => cards.Exists(card => card.UpgradeIndex == i) ? 0f : _content.Progression.RarityWeights[(int)upgrades[i].Rarity];
        while (cards.Count < Math.Min(_content.Progression.CardsOffered, upgrades.Count))
        {
            float total = 0f;
            for (int i = 0; i < upgrades.Count; i++) total += Weight(i);
            // Weights 6, 3 and 1 total 10; a roll of 7.5 leaves 1.5 after the first and stops in
            // the second.
            float roll = (float)_random.NextDouble() * total;
            int at = -1;
            for (int i = 0; i < upgrades.Count; i++)
            {
                if (Weight(i) <= 0f) continue;
                // If rounding leaves the roll unspent, at ends on the last upgrade with positive
                // weight.
                at = i;
                if ((roll -= Weight(i)) < 0f) break;
            }

            UpgradeDef def = upgrades[at];
            // Counted when offered, whether chosen or not.
            _offersByUpgrade[at]++;
            cards.Add(new UpgradeCard(at, def.Name, def.Description, def.Rarity, def.Category));
        }

        return [.. cards];
    }

    private void Emit(SimEventKind kind, Vec2 at, Vec2 direction, float value, long target = 0) =>
        _events.Add(new SimEvent(kind, at, direction, value, target));

    /// <summary>An enemy or the boss; the boss's Type is the slot after the enemies.</summary>
    private sealed class Body(int type, Vec2 position, float health, float speed, float radius, float contactDamage)
    {
        public readonly int Type = type;
        public readonly float Speed = speed;
        public readonly float Radius = radius;
        public readonly float ContactDamage = contactDamage;
        public Vec2 Position = position;
        /// <summary>
        /// Knockback velocity, in units a second.
        /// </summary>
        public Vec2 Push;
        public float Health = health;
    }

    /// <summary>A projectile; Source is -1 for the player's, else the ordinal of what fired it.</summary>
    private sealed class Shot(Vec2 position, Vec2 velocity, int life, int pierce, float damage, float radius, int source)
    {
        public readonly Vec2 Velocity = velocity;
        public readonly float Damage = damage;
        public readonly float Radius = radius;
        public readonly int Source = source;
        public Vec2 Position = position;
        public int Life = life;
        public int Pierce = pierce;
        public Body? LastHit;
    }

    private sealed class Gem(Vec2 position, float value)
    {
        public readonly float Value = value;
        public Vec2 Position = position;
    }
}
