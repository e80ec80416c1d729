using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Game.AudioManagement;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using Game.PhysicsManagement;
using Model = Game.SceneManagement.Model;

namespace Game.GameManagement.SceneObjects
{
  public class CarObject : SceneObject
  {
    public RaceContext context;
    public Vehicle vehicle;
    public ParticleEmitter[] DebrisEmitter;
    public SoundEmitter engineSoundEmitter;
    public SoundEmitter hornSoundEmitter;
    public SoundEmitter skidSoundEmitter;
    public SoundEmitter collisionSoundEmitter;
    public SoundEmitter lightCollisionSoundEmitter;

    public CarDefinition Definition;
    bool playingHorn = false;

    // Model
    public VideoManagement.ModelInstance modelInstance;
    public Model Model;
    public Texture2D AmbientOcclusion;
    public Model.Mesh ChassisMesh;
    public Model.Joint ChassisJoint;
    public BoundingBox ChassisBox;
    public WheelModel frontLeftModel;
    public WheelModel frontRightModel;
    public WheelModel backLeftModel;
    public WheelModel backRightModel;
    public float MaxWheelTravel;
    public float Length;
    public float Width;
    public float Height;
    public float MinWheelRadius;

    public CarObject(RaceContext i_context, CarDefinition i_definition,
                     Transform i_transform) :
      base(i_context.sceneContext)
    {
      context = i_context;
      Definition = i_definition;
      InitializeCarDefinition();

      vehicle = new Vehicle(sceneContext.physicsContext,
                               ChassisBox,
                               Definition.FrontWheelDrive,
                               Definition.RearWheelDrive,
                               Definition.MaxSteerAngle,
                               Definition.SideFriction,
                               Definition.ForwardFriction,
                               MaxWheelTravel,
                               Definition.WheelRestingFrac,
                               Definition.WheelDampingFrac,
                               Definition.EngineTorque,
                               Definition.Mass,
                               Definition.MaxSpeed,
                               frontLeftModel.position,
                               frontRightModel.position,
                               backLeftModel.position,
                               backRightModel.position,
                               frontLeftModel.radius,
                               frontRightModel.radius,
                               backLeftModel.radius,
                               backRightModel.radius);

      modelInstance =
        sceneContext.sceneRenderer.CreateModelInstance(Model);
      modelInstance.renderData.jointMatrices =
        new Matrix[Model.joints.Length];

      engineSoundEmitter = new SoundEmitter(sceneContext.soundContext,
                                            Definition.EngineSfxName);
      hornSoundEmitter = new SoundEmitter(sceneContext.soundContext,
                                          Definition.HornSfxName);
      skidSoundEmitter = new SoundEmitter(sceneContext.soundContext,
                                          Definition.SkidSfxName);
      collisionSoundEmitter = new SoundEmitter(sceneContext.soundContext,
        "sfx_heavyImpact");
      lightCollisionSoundEmitter = new SoundEmitter(sceneContext.soundContext,
        "sfx_lightImpact");

      SetTransform(i_transform);

      // Debris Emitters
      if (context.DebrisSystem != null)
      {
        DebrisEmitter = new ParticleEmitter[4];

        DebrisEmitter[0] = new ParticleEmitter(sceneContext,
                                               context.DebrisSystem,
                                               Transform.Identity, 0.0f,
                                               Vector3.Zero);
        DebrisEmitter[0].BindSceneObject(this, new Transform(
          this.frontLeftModel.position, Quaternion.Identity));
        DebrisEmitter[0].AddDependency(this);

        DebrisEmitter[1] = new ParticleEmitter(sceneContext,
                                               context.DebrisSystem,
                                               Transform.Identity, 0.0f,
                                               Vector3.Zero);
        DebrisEmitter[1].BindSceneObject(this, new Transform(
          this.frontRightModel.position, Quaternion.Identity));
        DebrisEmitter[1].AddDependency(this);

        DebrisEmitter[2] = new ParticleEmitter(sceneContext,
                                               context.DebrisSystem,
                                               Transform.Identity, 0.0f,
                                               Vector3.Zero);
        DebrisEmitter[2].BindSceneObject(this, new Transform(
          this.backLeftModel.position, Quaternion.Identity));
        DebrisEmitter[2].AddDependency(this);

        DebrisEmitter[3] = new ParticleEmitter(sceneContext,
                                               context.DebrisSystem,
                                               Transform.Identity, 0.0f,
                                               Vector3.Zero);
        DebrisEmitter[3].BindSceneObject(this, new Transform(
          this.backRightModel.position, Quaternion.Identity));
        DebrisEmitter[3].AddDependency(this);
      }
    }

    public void InitializeCarDefinition()
    {
      // Get model and ambient occlusion map from the content
      Model = Globals.contentManager.Load<Model>(Definition.Filename);

      ChassisMesh = Model.FindMesh("chassis");
      ChassisBox = ChassisMesh.aabb;

#if WINDOWS_PHONE
      AmbientOcclusion = null;
#else
      AmbientOcclusion = Globals.contentManager.Load<Texture2D>(
        Definition.DynamicOcclusionTextureName);
#endif

      Vector3 size = ChassisBox.Max - ChassisBox.Min;
      Length = size.Z;
      Width = size.X;
      Height = size.Y;

      frontLeftModel = new WheelModel(Model.FindMesh("tyre_ant_left"));
      frontRightModel = new WheelModel(Model.FindMesh("tyre_ant_right"));
      backLeftModel = new WheelModel(Model.FindMesh("tyre_post_left"));
      backRightModel = new WheelModel(Model.FindMesh("tyre_post_right"));

      frontLeftModel.position -=
        Vector3.UnitX * frontLeftModel.width / 2.0f;
      frontRightModel.position +=
        Vector3.UnitX * frontRightModel.width / 2.0f;
      backLeftModel.position -=
        Vector3.UnitX * backLeftModel.width / 2.0f;
      backRightModel.position +=
        Vector3.UnitX * backRightModel.width / 2.0f;

      MinWheelRadius = Math.Min(Math.Min(
        frontLeftModel.radius, frontRightModel.radius),
        Math.Min(
        backLeftModel.radius, backRightModel.radius));

      MaxWheelTravel = MinWheelRadius * Definition.MaxWheelTravelFraction;
    }

    public void SetTransform(Transform i_transform)
    {
      transform = i_transform;
      vehicle.SetTransform(transform);
    }

    public Matrix GetWheelMatrix(int i)
    {
      return vehicle.GetWheelMatrix(i);
    }

    public void PlayHorn()
    {
      if (hornSoundEmitter != null)
      {
        hornSoundEmitter.SetTransform(transform);
        hornSoundEmitter.Play();
        playingHorn = true;
      }
    }

    public override void Synchronize()
    {
      // Model
      modelInstance.renderData.worldMatrix = transform.WorldMatrix;

      // Wheels
      modelInstance.renderData.jointMatrices[backRightModel.joint.index] =
        backRightModel.joint.absoluteTransformInv *
        vehicle.GetWheelMatrix(0) *
        backRightModel.joint.absoluteTransform * modelInstance.renderData.worldMatrix;

      modelInstance.renderData.jointMatrices[frontRightModel.joint.index] =
        frontRightModel.joint.absoluteTransformInv *
        vehicle.GetWheelMatrix(1) *
        frontRightModel.joint.absoluteTransform * modelInstance.renderData.worldMatrix;

      modelInstance.renderData.jointMatrices[backLeftModel.joint.index] =
        backLeftModel.joint.absoluteTransformInv *
        vehicle.GetWheelMatrix(2) *
        backLeftModel.joint.absoluteTransform * modelInstance.renderData.worldMatrix;

      modelInstance.renderData.jointMatrices[frontLeftModel.joint.index] =
        frontLeftModel.joint.absoluteTransformInv *
        vehicle.GetWheelMatrix(3) *
        frontLeftModel.joint.absoluteTransform * modelInstance.renderData.worldMatrix;

      for (int i = 0; i < modelInstance.renderData.jointMatrices.Length; i++)
      {
        if (i != backRightModel.joint.index &&
            i != frontRightModel.joint.index &&
            i != backLeftModel.joint.index &&
            i != frontLeftModel.joint.index)
        {
          modelInstance.renderData.jointMatrices[i] =
            modelInstance.renderData.worldMatrix;
        }
      }

      // Sound
      if (engineSoundEmitter != null)
      {
        engineSoundEmitter.SetTransform(transform);

        if (engineSoundEmitter.Cue != null)
        {
          if (engineSoundEmitter.Cue.IsPlaying)
          {
            float velocityNorm =
              MathHelper.Clamp(vehicle.Velocity.Length() / Definition.MaxSpeed,
              0.0f, 1.0f);
            engineSoundEmitter.Cue.SetVariable("Intensity", velocityNorm);
          }
        }
        engineSoundEmitter.Play();
      }

      if (skidSoundEmitter != null)
      {
        if (vehicle.MaxSkidding > Globals.gameManager.kSkiddingThreshold &&
            vehicle.Velocity.Length() > 1.0f &&
            vehicle.Chassis.Body.IsBodyEnabled)
        {
          skidSoundEmitter.SetTransform(transform);
          if (skidSoundEmitter.Cue != null)
          {
            if (skidSoundEmitter.Cue.IsPlaying)
            {
              float intensity =
                MathHelper.Clamp(vehicle.MaxSkidding -
                                 Globals.gameManager.kSkiddingThreshold, 0.0f, 1.0f);
              skidSoundEmitter.Cue.SetVariable("Intensity", intensity);
            }
          }
          skidSoundEmitter.Play();
        }
        else
          skidSoundEmitter.Stop();
      }

      if (vehicle.CollisionCount > 0)
      {
        float oldSpeed = vehicle.Chassis.Body.OldVelocity.Length();
        float currentSpeed = vehicle.Chassis.Body.Velocity.Length();
        if (oldSpeed > Globals.gameManager.kHiSpeedCollision / 3.6f &&
            currentSpeed < 2.0f && collisionSoundEmitter != null)
        {
          collisionSoundEmitter.SetTransform(transform);
          collisionSoundEmitter.Play();
          vehicle.Chassis.Body.Velocity *= 0.5f;
        }

        if (oldSpeed <= Globals.gameManager.kHiSpeedCollision / 3.6f &&
            currentSpeed > 2.0f && lightCollisionSoundEmitter != null)
        {
          lightCollisionSoundEmitter.SetTransform(transform);
          lightCollisionSoundEmitter.Play();
        }
      }

      if (playingHorn)
        hornSoundEmitter.SetTransform(transform);
      else if (hornSoundEmitter.IsDisposed)
        playingHorn = false;

      // Aabs
      modelInstance.renderData.aabs.Center =
        transform.TransformPoint(Model.aabs.Center);
      modelInstance.renderData.aabs.Radius = Model.aabs.Radius;
    }

    public override void CheckVisibility(CameraObject i_camera)
    {
      if (i_camera.renderData.frustum.Contains(modelInstance.renderData.aabs)
        == ContainmentType.Disjoint)
      {
        modelInstance.renderData.VisibilityTestFailed = true;
      }
      else
      {
        modelInstance.renderData.VisibilityTestFailed = false;
        i_camera.renderData.visibleBox = BoundingBox.CreateMerged
(i_camera.renderData.visibleBox,
  BoundingBox.CreateFromSphere(modelInstance.renderData.aabs));
      }
    }

    public override void Update(float i_elapsedTime)
    {
      base.Update(i_elapsedTime);

      transform = vehicle.Transform;
      modelInstance.SetTransform(transform);
    }

    public struct WheelModel
    {
      public Model.Mesh mesh;
      public Model.Joint joint;
      public Vector3 position;
      public float radius;
      public float width;

      public WheelModel(Model.Mesh i_mesh)
      {
        mesh = i_mesh;
        joint = i_mesh.joint;
        position = joint.absoluteTransform.Translation;

        radius = ((mesh.aabb.Max.Z - mesh.aabb.Min.Z) / 2.0f +
                    (mesh.aabb.Max.Y - mesh.aabb.Min.Y) / 2.0f) / 2.0f;
        width = (mesh.aabb.Max.X - mesh.aabb.Min.X) / 2.0f;
      }
    }
  }
}
