<%@ WebService Language="C#" Class="edu.zennelor.Zaldetor.Jobs.TableJobs" %>
