using UnityEngine;
using Xunit;

public class PowerTests
{
	static T Make<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	[Fact]
	public void CapacitorChargesThroughSplitterHoldsThenDischarges()
	{
		EngineHost.Reset();
		PowerCapacitor source = null, target = null;
		PowerSplitter splitter = null;
		EngineHost.Build(() => {
			source = Make<PowerCapacitor>("source");
			source.startPowered = true;
			source.minimumFillTime = 0;
			target = Make<PowerCapacitor>("target");
			target.chargeSpeed = 2;
			target.dischargeSpeed = 1;
			target.minimumFillTime = 0.5f;
			splitter = Make<PowerSplitter>("splitter");
			splitter.inputs = new[] { source.gameObject };
			splitter.outputs = new[] { target.gameObject };
		});
		EngineHost.Frame();
		Assert.True(target.IsReceivingPower);
		Assert.False(target.HasPower());
		EngineHost.Run(0.6f);
		Assert.True(target.HasPower());

		target.SetPower(false);
		EngineHost.Run(0.3f);
		Assert.Equal(1f, target.charge);
		EngineHost.Run(0.5f);
		Assert.InRange(target.charge, 0.1f, 0.9f);
		Assert.False(target.HasPower());
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void SplitterNeedsEveryInputUnlessTold()
	{
		EngineHost.Reset();
		PowerCapacitor on = null, off = null, output = null;
		PowerSplitter splitter = null;
		EngineHost.Build(() => {
			on = Make<PowerCapacitor>("on");
			on.startPowered = true;
			off = Make<PowerCapacitor>("off");
			output = Make<PowerCapacitor>("out");
			splitter = Make<PowerSplitter>("splitter");
			splitter.inputs = new[] { on.gameObject, off.gameObject };
			splitter.outputs = new[] { output.gameObject };
		});
		EngineHost.Frame();
		Assert.False(splitter.HasPower());
		Assert.False(output.IsReceivingPower);

		splitter.requireAllInputs = false;
		splitter.UpdateStatus();
		Assert.True(output.IsReceivingPower);
	}
}
