/// <summary>
/// Runs a two-layer feed-forward network whose weight matrices each carry an extra last row of bias
/// weights, added with a fixed input of 1. Each hidden unit has its own type: 1 clamps negative
/// sums to zero, 2 clamps positive sums to zero, and any other value leaves the sum linear. The
/// outputs are plain weighted sums. loadFromMessage must receive the sizes, both weight matrices
/// row by row, one byte per hidden unit, radiation and timesReproduced in exactly that order.
/// calculateOutput returns its internal output array, so the next call overwrites values a caller
/// still holds.
/// </summary>
public class NN {
	public static double MIN_RADIATION = 0.001;

	private int numInputs;
	private int numHidden;
	private int numOutputs;

	private double[] hidden;
	private double[] output;

	public double[,] weightsIH;
	public double[,] weightsHO;

	private double radiation = 0.0;

	public int timesReproduced = 0;

	public int[] rectifierTypes;

	public NN(int numInputs, int numHidden, int numOutputs) {
		this.numInputs = numInputs;
		this.numHidden = numHidden;
		this.numOutputs = numOutputs;

		weightsIH = new double[numInputs+1,numHidden];
		weightsHO = new double[numHidden+1,numOutputs];

		hidden = new double[numHidden];
		output = new double[numOutputs];

		rectifierTypes = new int[numHidden];

		for (int i = 0; i < numHidden; i++) {
			rectifierTypes[i] = (int) (CryptoUtil.random() * 3);
		}
	}

	public void loadFromMessage(Message m) {
		numInputs = m.read4Bytes();
		numHidden = m.read4Bytes();
		numOutputs = m.read4Bytes();

		weightsIH = new double[numInputs+1,numHidden];
		weightsHO = new double[numHidden+1,numOutputs];

		hidden = new double[numHidden];
		output = new double[numOutputs];

		for (int i = 0; i < numInputs+1; i++) {
			for (int j = 0; j < numHidden; j++) {
				weightsIH[i,j] = m.readDouble();
			}
		}

		for (int i = 0; i < numHidden+1; i++) {
			for (int j = 0; j < numOutputs; j++) {
				weightsHO[i,j] = m.readDouble();
			}
		}

		for (int i = 0; i < numHidden; i++) {
			rectifierTypes[i] = m.readByte();
		}

		radiation = m.readDouble();
		timesReproduced = m.read4Bytes();
	}

	public double calculateHidden(int h, double[] inputs) {
		double net = 0.0;
		for (int i = 0; i < numInputs; i++) {
			net += weightsIH[i,h] * inputs[i];
		}

		net += weightsIH[numInputs,h] * 1;

		if (rectifierTypes[h] == 1 && net < 0) {
			net = 0;
		}

		if (rectifierTypes[h] == 2 && net > 0) {
			net = 0;
		}

		return net;
	}

	public double[] calculateOutput(double[] inputs) {
		for (int i = 0; i < numHidden; i++) {
			hidden[i] = calculateHidden(i, inputs);
		}

		for (int i = 0; i < numOutputs; i++) {
			double net = 0.0;
			for (int j = 0; j < numHidden; j++) {
				net += weightsHO[j,i] * hidden[j];
			}
			net += weightsHO[numHidden,i];
			output[i] = net;
		}

		return output;
	}
}
