using SYTENEX_SDK_ANDROID;

/// <summary>
/// Values arrive from EEGController already capped at 1. The array length follows NUM_MENTALSTATES.
/// </summary>
public static class useEEG {

	//Latest Mental States from the headband, in the SDK's order: 0 Relaxation, 1 Attention
	public static float[] mentalStateData = new float[EEGConstants.NUM_MENTALSTATES];
}
