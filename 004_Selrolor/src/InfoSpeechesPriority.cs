// The priority an InfoBox message is queued with; no caller names one yet
public enum InfoSpeechesPriority
{
}
