using System.Linq;
using ElementalistMod.Survivors.Elementalist;
using RoR2;
using UnityEngine;
using Xunit;

namespace ElementalistMod.Tests
{
    // V1-V11: the model's add-ons, on the body the run spawns, the lobby display and the logbook model.
    public class ModelVisualTests : GameTest
    {
        internal static Transform Child(Transform model, string name)
        {
            return model.GetComponentInChildren<ChildLocator>().FindChild(name);
        }

        internal static Transform Bone(Transform model, string name)
        {
            return model.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
        }

        // The angle between two rotations, as far as their forward and up axes part.
        internal static float Turn(Quaternion a, Quaternion b)
        {
            return Mathf.Max(Vector3.Angle(a * Vector3.forward, b * Vector3.forward), Vector3.Angle(a * Vector3.up, b * Vector3.up));
        }

        internal static void Same(float[] expected, params float[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], actual[i], 4);
            }
        }

        // V1: only the chosen weapon's model shows in play, the gun and orb hidden; the orb sits at the weapon's seat
        // (sword at rest, axe 0.565 along the axe, crossbow on the gun bone at local y 0.28 of the limbs); a piece
        // grows in from its seat (ease-out cubic over 0.29 s).
        [Fact]
        public void V1_ChosenWeaponShownOrbSeatedPiecesGrow()
        {
            var seats = new[] { ("InfernalSword", "SwordModel", "SwordBase", 0.09f), ("ConflagrantAxe", "AxeModel", "SwordBase", 0.655f),
                ("SmolderingCrossbow", "CrossbowModel", "gun", 0.63f) };
            foreach ((string weapon, string shown, string seat, float z) in seats)
            {
                Transform model = Model(Respawn(weapon));
                foreach (string part in new[] { "GunModel", "Orb", "SwordModel", "AxeModel", "CrossbowModel" })
                {
                    Assert.Equal(part == shown, Child(model, part).gameObject.activeSelf);
                }
                Transform orb = Child(model, "Orb");
                Assert.Equal(seat, orb.parent.name);
                Near(new Vector3(0f, 0f, z), orb.localPosition);
            }
            Transform sword = Model(Respawn("InfernalSword"));
            Transform handle = Child(sword, "SwordHandle");
            Vector3 rest = handle.localPosition;
            Vector3 seatInSword = handle.parent.InverseTransformPoint(Child(sword, "Orb").position);
            ElementalistModel.ShowWeaponPieces(sword, ElementalistWeapon.InfernalSword, 2);
            Assert.True(Child(sword, "SwordBlade").gameObject.activeSelf && handle.gameObject.activeSelf);
            Assert.False(Child(sword, "SwordGuard").gameObject.activeSelf);
            Near(Vector3.one * 0.001f, handle.localScale, 1e-5f);
            Near(seatInSword, handle.localPosition);
            Step(0.15f);
            float eased = 1f - Mathf.Pow(1f - 9f / 60f / 0.29f, 3f);
            Near(Vector3.one * eased, handle.localScale);
            Step(0.15f);
            Near(Vector3.one, handle.localScale);
            Near(rest, handle.localPosition);
        }

        // V2: the head bobs up to 0.2 of its half height (0.15) over 2.4 s and spins 35 deg/s about the model's up;
        // Incinerating Vault lifts it while rising, and lets go after.
        [Fact]
        public void V2_D20FloatsSpinsAndVaultLiftsIt()
        {
            Transform model = Model(Respawn("ConflagrantAxe", ("ElementalistConflagrantAxeUtility", "ElementalistIncineratingVault")));
            Transform head = Child(model, "HeadModel");
            var d20 = head.GetComponent<FloatingD20>();
            Step(0.3f);
            float t = Time.time;
            Assert.Equal(0.15f, d20.WorldRadius, 4);
            Near(d20.RestCenter + Vector3.up * Mathf.Sin(t * 2f * Mathf.PI / 2.4f) * 0.03f, head.position, 1e-4f);
            Assert.True(Turn(Quaternion.AngleAxis(35f * t, Vector3.up), head.rotation) < 0.1f);
            GameHost.Press("utility");
            Step(0.1f);
            GameHost.Release("utility");
            Assert.True(d20.extraLiftRadii > 1f, "lift " + d20.extraLiftRadii);
            float bob = Mathf.Sin(Time.time * 2f * Mathf.PI / 2.4f) * 0.03f;
            Assert.Equal(bob + d20.extraLiftRadii * 0.15f, (head.position - d20.RestCenter).y, 3);
            Step(2.5f);
            Assert.Equal(0f, d20.extraLiftRadii);
        }

        // V3: a boot stands on its foot bone, up along the shin; a grounded foot's sole is raised to the ground, a
        // raised one is not lowered; on the display the boots face the hips' front.
        [Fact]
        public void V3_BootsAndFeetFollowGroundAndHips()
        {
            Transform model = Model(Respawn("InfernalSword"));
            Transform foot = Bone(model, "foot.l"), calf = Bone(model, "calf.l");
            Transform boot = Child(model, "BootL").parent, sole = Child(model, "FootL").parent;
            Near(foot.position, boot.position);
            Assert.True(Vector3.Angle(calf.position - foot.position, boot.up) < 0.1f);
            foot.position += Vector3.down * 0.05f;
            Step(0.02f);
            float lowest = new[] { -0.07f, 0.07f }.SelectMany(x => new[] { 0.255f, -0.055f }, (x, z) => sole.TransformPoint(new Vector3(x, -0.015f, z)).y).Min();
            Assert.Equal(0f, lowest, 3);
            foot.position += Vector3.up * 0.4f;
            Step(0.02f);
            Near(foot.position, sole.position);

            Transform display = GameHost.ShowLobbyDisplay().transform;
            Step(0.05f);
            Bone(display, "base").localRotation = Quaternion.AngleAxis(90f, Vector3.up);
            Step(0.02f);
            Assert.True(Child(display, "BootL").parent.forward.x > 0.99f && Child(display, "FootR").parent.forward.x > 0.99f);
            Object.Destroy(display.parent.gameObject);
        }

        // V4: with the left thigh swung 60 deg forward, the front panel tilts 64 deg and is pushed out at most 0.10;
        // the back panel keeps its 4 deg margin.
        [Fact]
        public void V4_SkirtPanelsClearTheThighs()
        {
            Transform model = Model(Respawn("InfernalSword"));
            Transform front = Child(model, "Pteruge").parent, back = Child(model, "Tabard").parent;
            Vector3 frontRest = front.localPosition;
            Bone(model, "thigh.l").localRotation = Quaternion.AngleAxis(-60f, Vector3.right);
            Step(0.02f);
            Assert.True(Turn(Quaternion.AngleAxis(-64f, Vector3.right), front.localRotation) < 0.1f);
            Assert.True(Turn(Quaternion.AngleAxis(4f, Vector3.right), back.localRotation) < 0.1f);
            float push = (front.localPosition - frontRest).magnitude;
            Assert.True(push > 0f && push <= 0.1001f, "push " + push);
        }

        // V5: an upper arm moved off the chest is put back on its shoulder joint; an arm raised into the D20 is turned
        // until the forearm and fist are 0.15 x 1.59 clear of its rest centre.
        [Fact]
        public void V5_ShouldersPinnedArmsOutOfTheD20()
        {
            Transform model = Model(Respawn("InfernalSword"));
            Transform arm = Bone(model, "upper_arm.r");
            arm.position += new Vector3(0.1f, 0.05f, 0f);
            Step(0.02f);
            Near(new Vector3(0.2f, 0.05f, 0f), arm.localPosition);
            arm.localRotation = Quaternion.AngleAxis(-135f, Vector3.forward);
            Step(0.02f);
            var d20 = Child(model, "HeadModel").GetComponent<FloatingD20>();
            Vector3 elbow = Bone(model, "lower_arm.r").position, wrist = Bone(model, "hand.r").position;
            Vector3 fist = wrist + (wrist - elbow).normalized * 0.15f * 0.42f;
            float nearest = Enumerable.Range(0, 21).Select(i => i / 20f)
                .SelectMany(f => new[] { Vector3.Lerp(elbow, wrist, f), Vector3.Lerp(wrist, fist, f) })
                .Min(p => (p - d20.RestCenter).magnitude);
            Assert.True(nearest >= 0.15f * 1.59f - 1e-3f, "nearest " + nearest);
        }

        // V6: the sword's grip is put back into the fist when it is within 0.25, left when farther, and left alone
        // while the axe swings hold it.
        [Fact]
        public void V6_SwordSeatedInTheFist()
        {
            Transform model = Model(Respawn("InfernalSword"));
            Transform swordBase = Bone(model, "SwordBase");
            Vector3 seated = swordBase.localPosition;
            swordBase.position += Vector3.forward * 0.1f;
            Step(0.02f);
            Near(seated, swordBase.localPosition);
            swordBase.position += Vector3.forward * 0.3f;
            Step(0.02f);
            Near(seated + Vector3.forward * 0.3f, swordBase.localPosition);

            CharacterBody axe = Respawn("ConflagrantAxe");
            swordBase = Bone(Model(axe), "SwordBase");
            Animator animator = Model(axe).GetComponent<Animator>();
            GameHost.Press("primary");
            for (int frame = 0; frame < 30 && !animator.GetCurrentAnimatorStateInfo(1).IsName("AxeSwing1"); frame++)
            {
                Step(1f / 60f);
            }
            Vector3 held = swordBase.localPosition + Vector3.forward * 0.1f;
            swordBase.localPosition = held;
            Step(1f / 60f);
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("AxeSwing1"));
            Near(held, swordBase.localPosition);
        }

        // V7: the muzzle sits at the bolt's tip; while the crossbow shoots, the arm turns it at the crosshair's ground
        // point, and at most 70 deg.
        [Fact]
        public void V7_CrossbowMuzzleAimedAtCrosshair()
        {
            Transform model = Model(Respawn("SmolderingCrossbow"));
            Transform muzzle = Child(model, "CrossbowMuzzle");
            Assert.Equal("CrossbowModel", muzzle.parent.name);
            Near(new Vector3(0.2f, 0.92f, 0.7f), muzzle.position);
            GameHost.SetAim(new Vector3(3f, 0f, 10f));
            GameHost.Press("primary");
            Step(0.05f);
            Assert.True(Vector3.Angle(new Vector3(3f, 0f, 10f) - muzzle.position, muzzle.forward) < 0.5f);
            GameHost.Release("primary");

            model = Model(Respawn("SmolderingCrossbow"));
            muzzle = Child(model, "CrossbowMuzzle");
            Transform arm = Bone(model, "upper_arm.r");
            GameHost.SetAim(new Vector3(0f, 300f, 1f));
            GameHost.Press("primary");
            Step(0.05f);
            // The arm's pose as the shoot animation writes it each frame, then one frame's aim on top.
            arm.localRotation = Quaternion.identity;
            Step(1f / 60f);
            GameHost.SetAim(new Vector3(0f, 1.5f, 10f));
            Assert.Equal(70f, Vector3.Angle(Vector3.forward, muzzle.forward), 1);
        }

        // V8: while Flaring Bolt charges (1 s), the bolt glows at _EmPower 3 x Lerp(1, 6, charge) and swells
        // x Lerp(1, 2, charge) about its middle; released, it is back to its base look.
        [Fact]
        public void V8_BoltGlowFollowsCharge()
        {
            Transform model = Model(Respawn("SmolderingCrossbow", ("ElementalistSmolderingCrossbowPrimary", "ElementalistFlaringBolt")));
            Renderer glow = Child(model, "CrossbowBoltGlow").GetComponent<Renderer>();
            var block = new MaterialPropertyBlock();
            float Power()
            {
                glow.GetPropertyBlock(block);
                return block.GetFloat(Shader.PropertyToID("_EmPower"));
            }
            var bolt = model.GetComponent<Survivors.Elementalist.Components.CrossbowChargeGlow>();
            GameHost.Press("primary");
            Step(0.25f);
            Assert.InRange(bolt.charge, 0.15f, 0.3f);
            Assert.Equal(3f * Mathf.Lerp(1f, 6f, bolt.charge), Power(), 3);
            Near(Vector3.one * Mathf.Lerp(1f, 2f, bolt.charge), glow.transform.localScale);
            Step(1f);
            Assert.Equal(18f, Power(), 2);
            Near(Vector3.one * 2f, glow.transform.localScale);
            Near(new Vector3(0f, -0.25f, 0f), glow.transform.localPosition);
            GameHost.Release("primary");
            Step(0.1f);
            Assert.Equal(3f, Power(), 2);
            Near(Vector3.one, glow.transform.localScale);
            Near(Vector3.zero, glow.transform.localPosition);
            GameHost.SetAim(new Vector3(0f, 1.5f, 10f));
        }

        // V9: the shown weapon's burning piece has its flames (70/s + 25/m, 0.315-0.585 s, size 0.06-0.14, rising
        // 0.48-0.96 m/s, world space, max 300) and a point light (range 2.5, intensity 1.5) at its mesh centre.
        [Fact]
        public void V9_WeaponsBurn()
        {
            foreach ((string weapon, string piece) in new[] { ("InfernalSword", "SwordBlade"), ("ConflagrantAxe", "AxeBlade"), ("SmolderingCrossbow", "CrossbowLimbs") })
            {
                Transform burning = Child(Model(Respawn(weapon)), piece);
                ParticleSystem flames = burning.Find("SwordFlames").GetComponent<ParticleSystem>();
                Assert.True(flames.isPlaying);
                ParticleSystem.MainModule main = flames.main;
                Same(new[] { 70f, 25f, 0.315f, 0.585f, 0.06f, 0.14f, 0.48f, 0.96f }, flames.emission.rateOverTime.constant, flames.emission.rateOverDistance.constant,
                    main.startLifetime.constantMin, main.startLifetime.constantMax, main.startSize.constantMin, main.startSize.constantMax,
                    flames.velocityOverLifetime.y.constantMin, flames.velocityOverLifetime.y.constantMax);
                Assert.Equal((ParticleSystemSimulationSpace.World, 300), (main.simulationSpace, main.maxParticles));
                Assert.Equal((ParticleSystemCurveMode.TwoConstants, ParticleSystemCurveMode.TwoConstants), (flames.velocityOverLifetime.x.mode, flames.velocityOverLifetime.z.mode));
                Assert.Equal(burning.GetComponent<MeshRenderer>(), flames.shape.meshRenderer);
                Light light = burning.Find("SwordFlamesLight").GetComponent<Light>();
                Assert.Equal((LightType.Point, 2.5f, 1.5f), (light.type, light.range, light.intensity));
                Near(burning.GetComponent<MeshFilter>().sharedMesh.bounds.center, light.transform.localPosition);
                Assert.Single(burning.GetComponentsInChildren<ParticleSystem>(true));
            }
        }

        // V10: the glow materials' colours, the body glow shared by the listed parts with its 128x128 point-filtered
        // mask, and the display's renderers rebuilt by name from the body's with its default materials.
        [Fact]
        public void V10_GlowMaterialsAndDisplayRenderers()
        {
            Material glow = ElementalistModel.ElementGlowMaterial;
            Assert.Equal((new Color(1f, 0.4f, 0.08f), new Color(1f, 0.4f, 0.08f), 3f), (glow.GetColor("_Color"), glow.GetColor("_EmColor"), glow.GetFloat("_EmPower")));
            Assert.Equal(Texture2D.whiteTexture, glow.GetTexture("_EmTex"));
            Assert.Equal(new Color(1f, 0.42f, 0.06f), ElementalistModel.SwordOrangeMaterial.GetColor("_Color"));
            Transform model = Model(Respawn("SmolderingCrossbow"));
            Assert.Equal("matElementalistGlow", Child(model, "CrossbowBoltGlow").GetComponent<Renderer>().sharedMaterial.name);
            Material[] parts = ElementalistModel.bodyGlowChildNames.Select(name => Child(model, name).GetComponent<Renderer>().sharedMaterial).ToArray();
            Assert.All(parts, material => Assert.Equal("matElementalistBodyGlow", material.name));
            Assert.Equal((new Color(1f, 0.22f, 0.03f), 1.5f), (parts[0].GetColor("_EmColor"), parts[0].GetFloat("_EmPower")));
            var mask = (Texture2D)parts[0].GetTexture("_EmTex");
            Assert.Equal((128, 128, FilterMode.Point), (mask.width, mask.height, mask.filterMode));
            int[][] white = { new[] { 15, 116 }, new[] { 25, 125 }, new[] { 6, 107 } }, black = { new[] { 14, 116 }, new[] { 26, 120 }, new[] { 20, 115 }, new[] { 64, 64 } };
            Assert.All(white, p => Assert.Equal(Color.white, mask.GetPixel(p[0], p[1])));
            Assert.All(black, p => Assert.Equal(Color.black, mask.GetPixel(p[0], p[1])));

            CharacterModel body = model.GetComponent<CharacterModel>();
            GameObject display = GameHost.ShowLobbyDisplay();
            CharacterModel.RendererInfo[] shown = display.GetComponent<CharacterModel>().baseRendererInfos;
            Assert.Equal(body.baseRendererInfos.Select(info => info.renderer.name), shown.Select(info => info.renderer.name));
            Assert.Equal(body.baseRendererInfos.Select(info => info.defaultMaterial.name), shown.Select(info => info.defaultMaterial.name));
            Assert.All(shown, info => Assert.Contains(info.renderer, display.GetComponentsInChildren<Renderer>(true)));
            Object.Destroy(display.transform.parent.gameObject);
        }

        // V11: the logbook's model, on its own: no gun, no orb, no weapon model (its pieces whole), arm layers at 0.
        [Fact]
        public void V11_LogbookModelAtRest()
        {
            Animator prefabAnimator = BodyCatalog.GetBodyPrefab(Player.bodyIndex).GetComponent<ModelLocator>().modelTransform.GetComponent<Animator>();
            float[] weights = prefabAnimator.weights;
            // Arm layers that the controller starts at full weight, so the test sees them zeroed.
            prefabAnimator.weights = new[] { 1f, 1f, 1f, 1f, 1f, 1f, 1f };
            GameObject logbook;
            try
            {
                logbook = GameHost.ShowLogbookModel();
            }
            finally
            {
                prefabAnimator.weights = weights;
            }
            Step(0.02f);
            Transform model = logbook.transform;
            Assert.All(new[] { "GunModel", "Orb", "SwordModel", "AxeModel", "CrossbowModel" }, part => Assert.False(Child(model, part).gameObject.activeSelf));
            Assert.All(ElementalistModel.swordPieceNames, piece => Assert.Equal((true, Vector3.one), (Child(model, piece).gameObject.activeSelf, Child(model, piece).localScale)));
            Animator animator = logbook.GetComponent<Animator>();
            Assert.Equal(new[] { 1f, 1f, 1f, 0f, 0f, 0f, 1f }, Enumerable.Range(0, 7).Select(animator.GetLayerWeight));
            Object.Destroy(logbook);
            Assert.True(Child(Model(Respawn("InfernalSword")), "SwordModel").gameObject.activeSelf);
        }
    }
}
