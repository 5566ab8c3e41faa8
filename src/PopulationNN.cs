/*
 * Groups NN members of one shape and averages their outputs. loadFromBytes reads the population
 * size and layer sizes, builds that many members, then lets each member read its own block from
 * the same Message in list order. Each block overwrites the member's randomly chosen hidden-unit
 * types.
 */
using System.Collections.Generic;

public class PopulationNN {
	private int numInputs;
	private int numHidden;
	public int numOutputs;

	public List<NN> members = new List<NN>();

	public double fitness = 0.0;

	public PopulationNN(int populationSize, int numInputs, int numHidden, int numOutputs) {
		this.numInputs = numInputs;
		this.numHidden = numHidden;
		this.numOutputs = numOutputs;
		for (int i = 0; i < populationSize; i++) {
			NN nn = new NN(numInputs, numHidden, numOutputs);
			members.Add(nn);
		}
	}

	public static PopulationNN loadFromBytes(byte[] bytes) {
		Message m = new Message(bytes);

		int populationSize = m.read4Bytes();
		int numInputs = m.read4Bytes();
		int numHidden = m.read4Bytes();
		int numOutputs = m.read4Bytes();

		PopulationNN pnn = new PopulationNN(populationSize, numInputs, numHidden, numOutputs);

		for (int i = 0; i < pnn.members.Count; i++) {
			pnn.members[i].loadFromMessage(m);
		}

		return pnn;
	}

	// average of all the models
	public double[] calculateGroupOutput(double[] input) {
		// Only members with timesReproduced above zero are averaged. If none qualify, every
		// non-null member is used instead. Each member's output is summed at once, before the next
		// call reuses its array.
		double[] result = new double[numOutputs];

		int models = 0;
		for (int i = 0; i < members.Count; i++) {
			NN nn = members[i];
			if (nn == null) {
				continue;
			}

			if (nn.timesReproduced <= 0) {
				continue;
			}

			models++;

			double[] output = nn.calculateOutput(input);

			for (int j = 0; j < numOutputs; j++) {
				result[j] += output[j];
			}
		}

		if (models == 0) {
			for (int i = 0; i < members.Count; i++) {
				NN nn = members[i];
				if (nn == null) {
					continue;
				}
	
				models++;
	
				double[] output = nn.calculateOutput(input);
	
				for (int j = 0; j < numOutputs; j++) {
					result[j] += output[j];
				}
			}
		}

		for (int i = 0; i < numOutputs; i++) {
			result[i] = result[i]/models;
		}

		return result;
	}
}
