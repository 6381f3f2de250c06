// The level's world, laid out along a corridor (+Z) from the robot's start at (0,0,0): driving forward
// (W, 3 m/s) reaches each part in turn; the lethal laser trap is on a side branch to the right (+X) at
// z = 52, so the objective door at z = 64 can be reached alive. Serialized fields are set as a scene
// file would set them (StandIn.Set for private ones), before anything wakes.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Formats.Alembic.Importer;

public static class LevelWorld
{
    public const float RobotSpeed = 3f;      // m/s, PlayerCharacterController.baseMoveSpeed
    public const float RobotTurnSpeed = 90f; // degrees/s, PlayerCharacterController.baseRotateSpeed
    public const string PlayerCulling = "PlayerCulling";

    /// <summary>Builds the world; the robot's sensors take their screens from the UI's prefabs.</summary>
    public static void Build(LevelUI.Parts ui)
    {
        // Templates (prefabs) live under an inactive holder; Instantiate clones them active.
        GameObject prefabs = new GameObject("LevelPrefabs");
        prefabs.SetActive(false);

        PlayerCharacterController player = Robot(ui, Pizza(prefabs.transform));
        ForceRobot(new Vector3(-40f, 0f, 0f));

        // Start area (behind and beside the robot): voice lines, the tester, the event door.
        BeginIntroSound intro = Obj("IntroSound", new Vector3(0f, 0f, -3f)).AddComponent<BeginIntroSound>();
        intro.tagVoiceLine = VoiceLines.Intro;

        BeginSoundAfterTime delayed = Obj("DelayedVoiceLines", new Vector3(1f, 0f, -3f)).AddComponent<BeginSoundAfterTime>();
        delayed.timeUntilVoiceLine = 5f;
        delayed.tagVoiceLine = VoiceLines.TutorialDrive;
        StandIn.Set(delayed, "chainVoiceLines", true);
        StandIn.Set(delayed, "chainedVoiceLines", new List<string> { VoiceLines.TutorialDrive, VoiceLines.TutorialEject, VoiceLines.TutorialSensors });

        PlaySoundIfPlayerNotMove still = Obj("StandStillVoiceLine", new Vector3(-1f, 0f, -3f)).AddComponent<PlaySoundIfPlayerNotMove>();
        still.timeUntilVoiceLine = 10f;
        still.tagVoiceLine = VoiceLines.StandingStill;
        StandIn.Set(still, "player", player.transform);

        Obj("ObservableTester", new Vector3(-3f, 0f, -2f)).AddComponent<ObservableTester>();

        EventDoor(new Vector3(-2.6f, 1.25f, 6f));

        // The corridor, in driving order.
        SensorPickup(new Vector3(0f, 0.8f, 5f), prefabs.transform);

        PlayVoiceLineOnTriggerEnter line = Zone("VoiceLineTrigger", new Vector3(0f, 1.25f, 9f), new Vector3(4f, 2.5f, 1f)).AddComponent<PlayVoiceLineOnTriggerEnter>();
        line.tagVoiceLine = VoiceLines.CorridorAhead;

        FacilityDoors(16f);

        TakeDamageTriggerZone instant = Zone("InstantDamageZone", new Vector3(0f, 1f, 23.5f), new Vector3(4f, 2f, 1f)).AddComponent<TakeDamageTriggerZone>();
        instant.damageTakeMethod = TakeDamageTriggerZone.DamageTakeType.Instant;
        instant.damageType = DamageType.Falling;
        instant.DamageAmount = 15f;

        TakeDamageTriggerZone overTime = Zone("OverTimeDamageZone", new Vector3(0f, 1f, 28f), new Vector3(4f, 2f, 4f)).AddComponent<TakeDamageTriggerZone>();
        overTime.damageTakeMethod = TakeDamageTriggerZone.DamageTakeType.OverTime;
        overTime.damageType = DamageType.Lava;
        overTime.DamageAmount = 10f;  // per second, in 0.5 s ticks
        overTime.tagVoiceLine = VoiceLines.HazardWarning;

        AlternateFire(new Vector3(0f, 0f, 34f));

        PoisonCloud poison = Zone("PoisonCloud", new Vector3(0f, 1.5f, 40f), new Vector3(4f, 3f, 4f)).AddComponent<PoisonCloud>();
        poison.poisonDamagePerSecond = 5f;
        poison.tagVoiceLine = VoiceLines.PoisonWarning;

        Zone("FogVolume", new Vector3(0f, 1.5f, 46f), new Vector3(4f, 3f, 4f)).AddComponent<FogVolumeController>();

        LaserBranch(52f);
        Objective(60f);
    }

    // ---------- the robot ----------

    static PlayerCharacterController Robot(LevelUI.Parts ui, PizzaBehavior pizza)
    {
        GameObject robot = Obj("Robot", Vector3.zero);
        robot.tag = "Player";
        robot.layer = LayerMask.NameToLayer("Player");
        Rigidbody rb = robot.AddComponent<Rigidbody>();
        rb.mass = 20f;
        CapsuleCollider capsule = robot.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 0.8f, 0f);
        capsule.radius = 0.5f;
        capsule.height = 1.6f;

        Camera view = Obj("RobotCamera", new Vector3(0f, 2.2f, -3f), robot.transform).AddComponent<Camera>();
        view.tag = "MainCamera";
        view.transform.localRotation = Quaternion.Euler(15f, 0f, 0f);

        AlembicStreamPlayer left = Track("LeftTrack", -0.45f, robot.transform);
        AlembicStreamPlayer right = Track("RightTrack", 0.45f, robot.transform);

        Transform hatch = Obj("PizzaEjectionPoint", new Vector3(0f, 0.8f, 0.7f), robot.transform).transform;

        AudioSource tracksAudio = Obj("TracksAudio", Vector3.zero, robot.transform).AddComponent<AudioSource>();
        tracksAudio.clip = Assets.Clip("Robot Tracks", 2f);
        tracksAudio.loop = true;
        tracksAudio.playOnAwake = false;
        tracksAudio.volume = 0.5f;

        AudioSource ejectAudio = Obj("PizzaEjectionAudio", new Vector3(0f, 0.8f, 0.7f), robot.transform).AddComponent<AudioSource>();
        ejectAudio.clip = Assets.Clip("Pizza Launch", 0.5f);
        ejectAudio.playOnAwake = false;

        SpriteRenderer fog = Obj("FogPlane", new Vector3(0f, 1.2f, 0.6f), robot.transform).AddComponent<SpriteRenderer>();
        fog.sprite = Assets.Sprite("Fog");
        fog.color = Color.clear;

        // The camera sensors: two full-screen (colour, thermal), one not (black and white).
        CameraSensor<ColorCamera>("ColorCamera", robot.transform, new Vector3(0f, 1.3f, 0.5f), ui.colorCameraUIPrefab, true,
            Describe("Color Camera", "Sees the world in full colour.", "Color Camera Icon", 2, 2));
        CameraSensor<BlackAndWhiteCamera>("BlackAndWhiteCamera", robot.transform, new Vector3(0.2f, 1.3f, 0.5f), ui.blackAndWhiteUIPrefab, false,
            Describe("Black and White Camera", "A small monochrome view of what lies ahead.", "Black and White Camera Icon", 1, 1));
        CameraSensor<ThermoCamera>("ThermoCamera", robot.transform, new Vector3(-0.2f, 1.3f, 0.5f), ui.thermoUIPrefab, true,
            Describe("Thermo Camera", "Shows heat: fire, lasers and warm pizza.", "Thermo Camera Icon", 1, 2));

        PlayerCharacterController controller = robot.AddComponent<PlayerCharacterController>();
        controller.rb = rb;
        controller.fogPlane = fog;
        StandIn.Set(controller, "baseMoveSpeed", RobotSpeed);
        StandIn.Set(controller, "baseRotateSpeed", RobotTurnSpeed);
        StandIn.Set(controller, "leftTrackModel", left);
        StandIn.Set(controller, "rightTrackModel", right);
        StandIn.Set(controller, "trackAnimationSpeedMultiplier", 1f);
        StandIn.Set(controller, "pizzaBehavior", pizza);
        StandIn.Set(controller, "pizzaEjectionPoint", hatch);
        StandIn.Set(controller, "pizzaEjectionAudioSource", ejectAudio);
        StandIn.Set(controller, "tracksAudio", tracksAudio);
        return controller;
    }

    static AlembicStreamPlayer Track(string name, float x, Transform robot)
    {
        AlembicStreamPlayer track = Obj(name, new Vector3(x, 0.3f, 0f), robot).AddComponent<AlembicStreamPlayer>();
        track.Duration = 2f;  // the blank track animation's length
        return track;
    }

    static SensorDescription Describe(string name, string description, string icon, int x, int y)
        => new SensorDescription { name = name, description = description, icon = Assets.Sprite(icon), size = new Vector2Int(x, y) };

    static T CameraSensor<T>(string name, Transform parent, Vector3 localPosition, SensorUI uiPrefab, bool fullScreen, SensorDescription info) where T : Sensor
    {
        GameObject go = Obj(name, localPosition, parent);
        Camera camera = go.AddComponent<Camera>();
        T sensor = go.AddComponent<T>();
        sensor.SensorInfo = info;
        sensor.fullScreenSensor = fullScreen;
        StandIn.Set(sensor, "sensorUIPrefab", uiPrefab);
        StandIn.Set(sensor, "resolution", new Vector2Int(640, 360));
        StandIn.Set(sensor, "camera", camera);
        return sensor;
    }

    /// <summary>The pizza prefab: a whole pizza (trigger) with eight kinematic slices tagged PizzaSlice.</summary>
    static PizzaBehavior Pizza(Transform prefabs)
    {
        GameObject go = Obj("Pizza", Vector3.zero, prefabs);
        BoxCollider body = go.AddComponent<BoxCollider>();
        body.size = new Vector3(0.6f, 0.1f, 0.6f);
        body.isTrigger = true;
        PizzaBehavior pizza = go.AddComponent<PizzaBehavior>();  // adds its Rigidbody and AudioSource
        go.GetComponent<AudioSource>().playOnAwake = false;
        var slices = new Rigidbody[8];
        for (int i = 0; i < slices.Length; i++)
        {
            float angle = (i + 0.5f) * 45f;
            Vector3 at = Quaternion.Euler(0f, angle, 0f) * new Vector3(0f, 0f, 0.15f);
            GameObject slice = Obj("PizzaSlice" + (i + 1), at, go.transform);
            slice.transform.localRotation = Quaternion.Euler(0f, angle, 0f);
            slice.tag = "PizzaSlice";
            slices[i] = slice.AddComponent<Rigidbody>();
            slices[i].isKinematic = true;
            slices[i].mass = 0.1f;
            BoxCollider c = slice.AddComponent<BoxCollider>();
            c.size = new Vector3(0.2f, 0.05f, 0.25f);
        }
        StandIn.Set(pizza, "pizzaSlices", slices);
        return pizza;
    }

    // ---------- the force-driven robot, away from the corridor ----------

    static void ForceRobot(Vector3 at)
    {
        GameObject go = Obj("ForceRobot", at);
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.mass = 50f;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.5f, 0f);
        box.size = new Vector3(1.2f, 1f, 1.6f);
        RobotMovement movement = go.AddComponent<RobotMovement>();
        Transform pivot = Obj("ForceRobotCameraPivot", new Vector3(0f, 1.2f, 0f), go.transform).transform;
        Obj("ForceRobotCamera", Vector3.zero, pivot).AddComponent<Camera>();
        movement.cameraPivot = pivot;
    }

    // ---------- corridor parts ----------

    static void SensorPickup(Vector3 at, Transform prefabs)
    {
        // The sensor handed to the inventory: a template that is not on the robot yet.
        GameObject sensorTemplate = Obj("NightVisionSensor", Vector3.zero, prefabs);
        Camera camera = sensorTemplate.AddComponent<Camera>();
        BlackAndWhiteCamera sensor = sensorTemplate.AddComponent<BlackAndWhiteCamera>();
        sensor.SensorInfo = Describe("Night Vision Camera", "Sees in the dark, in black and white.", "Night Vision Icon", 2, 1);
        StandIn.Set(sensor, "camera", camera);
        StandIn.Set(sensor, "resolution", new Vector2Int(320, 180));

        GameObject go = Obj("SensorPickup", at);
        SphereCollider trigger = go.AddComponent<SphereCollider>();
        trigger.radius = 0.6f;
        trigger.isTrigger = true;
        Transform visual = Obj("SensorPickupVisual", Vector3.zero, go.transform).transform;
        SpriteRenderer icon = Obj("SensorPickupIcon", Vector3.zero, visual).AddComponent<SpriteRenderer>();
        SensorPickup pickup = go.AddComponent<SensorPickup>();
        pickup.sensorPickup = sensor;
        pickup.iconSensor = sensor.SensorInfo.icon;
        pickup.tagVoiceLine = VoiceLines.SensorFound;
        StandIn.Set(pickup, "floatingRoot", visual);
        StandIn.Set(pickup, "iconSpriteRenderer", icon);
    }

    /// <summary>A door sensor between two shutters (the near one "below" at z-3, the far one "above" at z+3).</summary>
    static void FacilityDoors(float z)
    {
        FacilityDoor below = Shutter("FacilityDoorBelow", new Vector3(0f, 1.25f, z - 3f));
        FacilityDoor above = Shutter("FacilityDoorAbove", new Vector3(0f, 1.25f, z + 3f));
        DoorSensor sensor = Zone("DoorSensor", new Vector3(0f, 1.5f, z), new Vector3(4f, 3f, 12f)).AddComponent<DoorSensor>();
        sensor.doorBelow = below;
        sensor.doorAbove = above;
    }

    static FacilityDoor Shutter(string name, Vector3 at)
    {
        GameObject go = Obj(name, at);
        go.AddComponent<BoxCollider>().size = new Vector3(4f, 2.5f, 0.2f);
        FacilityDoor door = go.AddComponent<FacilityDoor>();
        door.slideDirection = Vector3.up;
        door.slideDistance = 2.5f;
        door.duration = 0.8f;
        return door;
    }

    /// <summary>A side door in the left wall that opens and closes when the DoorToggleEvent is raised.</summary>
    static void EventDoor(Vector3 at)
    {
        GameEvent toggle = Assets.Register("DoorToggleEvent", StandIn.CreateAsset<GameEvent>(null));
        GameObject go = Obj("EventDoor", at);
        go.AddComponent<BoxCollider>().size = new Vector3(0.2f, 2.5f, 2f);
        FacilityDoor door = go.AddComponent<FacilityDoor>();
        door.slideDirection = Vector3.up;
        door.slideDistance = 2.5f;
        var response = new CustomGameEvent();
        response.AddListener((sender, data) => door.Toggle());  // the pairing's inspector-wired FacilityDoor.Toggle
        GameEventListener listener = go.AddComponent<GameEventListener>();
        listener.GameEventPairings = new[] { new GameEventListener.GameEventResponsePair("Toggle EventDoor", toggle, response, false) };
    }

    static void AlternateFire(Vector3 at)
    {
        GameObject go = Obj("AlternateFire", at);
        var zones = new GameObject[2];
        var vfx = new ParticleSystem[2];
        for (int i = 0; i < 2; i++)
        {
            float dz = i == 0 ? -1f : 1f;
            zones[i] = Zone("FireZone" + (i + 1), at + new Vector3(0f, 1f, dz), new Vector3(4f, 2f, 1f));
            zones[i].transform.SetParent(go.transform, true);
            StandIn.Set(zones[i].AddComponent<FireTriggerZone>(), "FireDamagePerSecond", 20f);
            vfx[i] = Obj("FireVfx" + (i + 1), new Vector3(0f, 0f, dz), go.transform).AddComponent<ParticleSystem>();
        }
        AlternateFire fire = go.AddComponent<AlternateFire>();
        fire.PauseTime = 2f;
        fire.OnTime = 2f;
        StandIn.Set(fire, "triggerZones", zones);
        StandIn.Set(fire, "vfx", vfx);
    }

    /// <summary>The side branch to the right (+X) at z: the laser trap slides in and switches on its beams,
    /// which run across the branch from its south wall to its north wall; the laser shooter stands at its end.</summary>
    static void LaserBranch(float z)
    {
        Wall("LaserWallSouth", new Vector3(8f, 1.25f, z - 2.25f), new Vector3(8f, 2.5f, 0.5f));
        Wall("LaserWallNorth", new Vector3(8f, 1.25f, z + 2.25f), new Vector3(8f, 2.5f, 0.5f));
        Wall("LaserWallEnd", new Vector3(12.25f, 1.25f, z), new Vector3(0.5f, 2.5f, 4f));

        // Faces +X (down the branch) and slides 2 m along it; its trigger spans the branch at x 3.5..4.5.
        GameObject go = Obj("LaserTrap", new Vector3(4f, 1f, z));
        go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        BoxCollider trigger = go.AddComponent<BoxCollider>();
        trigger.size = new Vector3(3.8f, 2f, 1f);
        trigger.isTrigger = true;
        LaserTrap trap = go.AddComponent<LaserTrap>();
        trap.distance = 2f;
        trap.duration = 1f;
        trap.delayBetweenLasers = 0.5f;
        trap.tagVoiceLine = VoiceLines.LaserWarning;

        var beams = new GameObject[3];
        for (int i = 0; i < beams.Length; i++)
        {
            // trap-local: x 1.9 is world z - 1.9 (the south side), z is along the branch
            GameObject beam = Obj("LaserBeam" + (i + 1), new Vector3(1.9f, -0.2f, 0.5f + i), go.transform);
            beam.transform.rotation = Quaternion.identity;  // fires +Z, across the branch
            BoxCollider kill = beam.AddComponent<BoxCollider>();
            kill.center = new Vector3(0f, 0f, 1.9f);
            kill.size = new Vector3(0.1f, 0.2f, 3.8f);
            kill.isTrigger = true;
            LaserBeam laser = beam.AddComponent<LaserBeam>();  // adds its LineRenderer
            laser.maxDistance = 50f;
            beam.AddComponent<KillPlayerLaser>().tagVoiceLine = new[] { VoiceLines.LaserDeath1, VoiceLines.LaserDeath2 };
            beam.SetActive(false);
            beams[i] = beam;
        }
        trap.laserBeams = beams;

        GameObject shooter = Obj("LaserShooter", new Vector3(11.5f, 1.5f, z));
        shooter.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
        GameObject active = Obj("LaserShooterActiveMesh", Vector3.zero, shooter.transform);
        active.AddComponent<MeshRenderer>();
        GameObject inactive = Obj("LaserShooterInactiveMesh", Vector3.zero, shooter.transform);
        inactive.AddComponent<MeshRenderer>();
        LaserShooterMeshController mesh = shooter.AddComponent<LaserShooterMeshController>();
        StandIn.Set(mesh, "ActiveMesh", active);
        StandIn.Set(mesh, "InactiveMesh", inactive);
    }

    /// <summary>The objective: a zone before the door (on the PlayerCulling layer, so a pizza launched
    /// inside it does not split on it), the hinged door at z+4, and the doorway trigger just behind it.</summary>
    static void Objective(float z)
    {
        GameObject go = Zone("Objective", new Vector3(0f, 1.5f, z), new Vector3(4f, 3f, 6f));
        go.layer = LayerMask.NameToLayer(PlayerCulling);
        ObjectiveBehavior objective = go.AddComponent<ObjectiveBehavior>();
        objective.tagVoiceLine = VoiceLines.ObjectiveNear;
        objective.openAngle = 90f;
        objective.duration = 1f;

        // The hinge at the doorway's left edge; the panel swings open by 90 degrees about it.
        GameObject hinge = Obj("ObjectiveDoor", new Vector3(-1f, 0f, z + 4f));
        GameObject panel = Obj("ObjectiveDoorPanel", new Vector3(1f, 1.25f, 0f), hinge.transform);
        panel.AddComponent<BoxCollider>().size = new Vector3(2f, 2.5f, 0.1f);
        objective.door = hinge;

        GameObject doorway = Obj("ObjectiveDoorway", new Vector3(0f, 1.25f, z + 4.5f));
        doorway.transform.SetParent(go.transform, true);
        BoxCollider through = doorway.AddComponent<BoxCollider>();
        through.size = new Vector3(2f, 2.5f, 0.4f);
        through.isTrigger = true;
        StandIn.Set(doorway.AddComponent<ObjectiveDoorBehavior>(), "objective", objective);
    }

    // ---------- helpers ----------

    static GameObject Obj(string name, Vector3 localPosition, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>An object at a world position with a box trigger of the given size.</summary>
    static GameObject Zone(string name, Vector3 at, Vector3 size)
    {
        GameObject go = Obj(name, at);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return go;
    }

    static void Wall(string name, Vector3 at, Vector3 size) => Obj(name, at).AddComponent<BoxCollider>().size = size;
}
